/*
 * Saves a requisition document from this form through s_guardarFormulario. It copies the text
 * boxes, selectors and date pickers into a doc_documento_requisicion built from the selected
 * record id and the current user. A record id of 0 starts the insert path. That path picks the
 * initial state and checks the document flow from the source document. It then either serializes
 * the document to a temp file, when the subtype has mandatory attributes, or inserts it and runs
 * the destination state's final procedure. An existing id is updated instead. Contacts are then
 * linked, and any error text goes to lbl_mensaje.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using capadatos;
using samm_web;
using samm_logica;
using samm_recursos;

namespace samm_componentes
{
    public partial class controles_seg_doc_documento_requisicion : formularioASCX
    {

        #region Metodos
        /// <summary>
        /// The only early exit is a main date after the present moment, which returns before
        /// anything is stored. Every other path reaches the contact step and the message handling
        /// at the end.
        /// </summary>
        public void s_guardarFormulario()
        {
            capadatos.samm_datos.doc_documento_requisicion l_doc_documento = new capadatos.samm_datos.doc_documento_requisicion(a_int_idRegistroSeleccionado, web.f_int_usuarioActual());
            string l_str_mensaje = "";

            l_doc_documento.a_str_documento_requisicion = txt_documento_requisicion.Text;
            l_doc_documento.a_str_telefonoEntrega = txt_telefonoEntrega.Text;
            l_doc_documento.a_str_direccionEntrega = txt_direccionEntrega.Texto;
            l_doc_documento.a_str_asunto = txt_asunto.Text;
            l_doc_documento.a_str_observaciones = txt_observaciones.Texto;
            l_doc_documento.a_str_solicitante = txt_solicitante.Text;
            // Every selector uses -1 for "nothing chosen". In that case the field is left as the
            // object had it after construction rather than being cleared.
            if (bus_sucursal.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_sucursal = bus_sucursal.ValorSeleccionado;
            }

            l_doc_documento.a_str_documento_codigo = txt_documento_codigo.Text;
            // An empty number keeps the existing value. Text that is not an integer makes
            // Convert.ToInt32 throw a FormatException, which this method does not catch.
            if (txt_documento_numero.Text != "")
            {
                l_doc_documento.a_int_documento_numero = Convert.ToInt32(txt_documento_numero.Text);
            }
            // The prefix is looked up from the selected subtype; when the selector holds -1 the
            // loaded prefix stays.
            if (bus_subtipoDocumento.ValorSeleccionado != -1)
            {
                l_doc_documento.a_str_prefijo = new capadatos.samm_datos.doc_subtipoDocumento(bus_subtipoDocumento.ValorSeleccionado, -1).a_str_prefijo;
            }
            if (txt_subtotal.Text != "")
            {
                l_doc_documento.a_dbl_subtotal = Convert.ToDouble(txt_subtotal.Text);
            }
            else
            {
                l_doc_documento.a_dbl_subtotal = 0.0;
            }
            if (txt_descuento.Text != "")
            {
                l_doc_documento.a_dbl_descuento = Convert.ToDouble(txt_descuento.Text);
            }
            else
            {
                l_doc_documento.a_dbl_descuento = 0.0;
            }
            if (txt_iva.Text != "")
            {
                l_doc_documento.a_dbl_iva = Convert.ToDouble(txt_iva.Text);
            }
            else
            {
                l_doc_documento.a_dbl_iva = 0.0;
            }

            if (txt_total.Text != "")
            {
                l_doc_documento.a_dbl_total = Convert.ToDouble(txt_total.Text);
            }
            else
            {
                l_doc_documento.a_dbl_total = 0.0;
            }
            if (txt_costo.Text != "")
            {
                l_doc_documento.a_dbl_costo = Convert.ToDouble(txt_costo.Text);
            }
            else
            {
                l_doc_documento.a_dbl_costo = 0.0;
            }
            if (txt_rentabilidad.Text != "")
            {
                l_doc_documento.a_dbl_rentabilidad = Convert.ToDouble(txt_rentabilidad.Text);
            }
            else
            {
                l_doc_documento.a_dbl_rentabilidad = 0.0;
            }
            if (txt_trm.Text != "")
            {
                l_doc_documento.a_dbl_trm = Convert.ToDouble(txt_trm.Text);
            }
            else
            {
                l_doc_documento.a_dbl_trm = 0.0;
            }

            // DateTime.Compare returning 0 or less allows a date equal to now or earlier. A date
            // of tomorrow, for example, shows fechaInvalida and stops before saving.
            if (fec_fecha_fh.Texto != "")
            {
                if (DateTime.Compare(fec_fecha_fh.FechaSeleccionada, DateAndTime.Now) <= 0)
                {
                    l_doc_documento.a_dat_fecha_fh = fec_fecha_fh.FechaSeleccionada;
                    lbl_mensaje.Text = "";
                }
                else
                {
                    lbl_mensaje.Text = Resources.res_mensajes.fechaInvalida;
                    return;
                }
            }
            if (fec_fechaSugerida_fh.Texto != "")
            {
                l_doc_documento.a_dat_fechaSugerida_fh = fec_fechaSugerida_fh.FechaSeleccionada;
            }
            if (fec_fechaCierre_ff.Texto != "")
            {
                l_doc_documento.a_dat_fechaCierre_ff = fec_fechaCierre_ff.FechaSeleccionada;
            }
            if (fec_fechaLimite_fh.Texto != "")
            {
                l_doc_documento.a_dat_fechaLimite_fh = fec_fechaLimite_fh.FechaSeleccionada;
            }
            if (bus_subtipoDocumento.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_subtipoDocumento = bus_subtipoDocumento.ValorSeleccionado;
            }

            if (bus_tercero_cliente.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_tercero_cliente = bus_tercero_cliente.ValorSeleccionado;
            }

            if (bus_documento.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_documento = bus_documento.ValorSeleccionado;
            }

            if (bus_tercero_proveedor.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_tercero_proveedor = bus_tercero_proveedor.ValorSeleccionado;
            }
            if (bus_prioridadDocumento.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_prioridadDocumento = bus_prioridadDocumento.ValorSeleccionado;
            }
            if (bus_moneda.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_moneda = bus_moneda.ValorSeleccionado;
            }

            // The state selector is honoured only while editing. On insert the state is always
            // overwritten with the subtype's initial state further down.
            if (this.a_enu_estadoFormulario == enu_estadoFormulario.Edicion && bus_estadoTipoDocumento.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_estadoTipoDocumento = bus_estadoTipoDocumento.ValorSeleccionado;
            }
            if (bus_motivoestado.ValorSeleccionado != -1)
            {
                l_doc_documento.a_int_id_motivoestado = bus_motivoestado.ValorSeleccionado;
            }

            // Id 0 means a new record.
            if (this.a_int_idRegistroSeleccionado == 0)
            {
                // A non-empty "src" query value replaces any source document chosen in
                // bus_documento. A non-numeric value throws in Convert.ToInt32.
                if (!string.IsNullOrEmpty(Request.QueryString["src"]))
                {
                    l_doc_documento.a_int_id_documento = Convert.ToInt32(Request.QueryString["src"]);
                }

                // The initial state depends on the subtype id already set on the object, so it
                // must run after the subtype selector has been read.
                l_doc_documento.a_int_id_estadoTipoDocumento = Documento.f_int_estadoInicial((enu_subTipoDocumento)l_doc_documento.a_int_id_subtipoDocumento, web.f_str_empresaActual("doc_estadotipodocumento"));
                enu_replicarItems l_enu_replicarItems;

                // The source document is built so that its subtype and state can be checked
                // against the new subtype. A result of errores skips the insert and shows
                // errorFlujoDocumento.
                capadatos.samm_datos.doc_documento l_doc = new capadatos.samm_datos.doc_documento(l_doc_documento.a_int_id_documento, web.f_int_usuarioActual());
                l_enu_replicarItems = Documento.f_int_validaReplicarItemsEnFlujoDocumento(l_doc.a_int_id_subtipoDocumento, l_doc.a_int_id_estadoTipoDocumento, l_doc_documento.a_int_id_subtipoDocumento.ToString(), web.f_str_empresaActual("doc_flujoDocumento"));



                if (l_enu_replicarItems != enu_replicarItems.errores)
                {
                    // With mandatory attributes the document is not inserted here. It is
                    // serialized to archivos/temp under a name made of the URL piece from "doc_"
                    // up to ".aspx", then "_" and the user id. For example,
                    // ".../doc_requisicion.aspx" for user 5 gives "doc_requisicion_5". The
                    // serializer's return value becomes the message, and a non-empty one is shown
                    // as a save error.
                    if (Documento.f_bol_documentoConAtributosObligatorios(l_doc_documento.a_int_id_subtipoDocumento, web.f_str_empresaActual()))
                    {
                        this.a_str_argumento = "inc_datosEquipo";
                        this.a_bln_atributoObligatorio = true;
                        l_str_mensaje = new Serializador().f_str_serializar(HttpContext.Current.Server.MapPath("../../archivos/temp/"), Request.RawUrl.Substring(Request.RawUrl.IndexOf("doc_"), Request.RawUrl.IndexOf(".aspx")-Request.RawUrl.IndexOf("doc_")) + "_" + web.f_int_usuarioActual(), l_doc_documento);
                    }
                    else
                    {
                        a_str_argumento = "";

                        DataTable l_dttEstadoDocumento_subtipoDocumento;
                        string l_str_sp_ejecucionFinal = "";
                        // This reads the final procedure name of active transitions whose
                        // destination is the initial state. Only the first row is used, and with
                        // no rows the name stays empty.
                        l_dttEstadoDocumento_subtipoDocumento = capadatos.samm_datos.doc_estadoTipoDocumento_subtipoDocumento.f_dttdoc_estadoTipoDocumento_subtipoDocumentos("active=1 and  id_estadotipodocumento_destino in (" + l_doc_documento.a_int_id_estadoTipoDocumento.ToString() + ")", "", "", "");
                        if (l_dttEstadoDocumento_subtipoDocumento.Rows.Count > 0)
                        {
                            l_str_sp_ejecucionFinal = l_dttEstadoDocumento_subtipoDocumento.Rows[0]["sp_ejecucionfinal"].ToString();
                        }

                        // An empty return means success and is taken as the point where the new id
                        // is available in a_int_id for the steps below.
                        l_str_mensaje = l_doc_documento.f_strInsertar(web.f_str_licencia(true), web.f_str_empresaActual(), null);
                        if(string.IsNullOrEmpty(l_str_mensaje))
                        {
                            // The final procedure runs only after a successful insert. Any
                            // exception it throws is caught and ignored, so the saved document and
                            // the empty message stand.
                            try
                            {
                                //Crear la acción interna del estado destino
                                capadatos.samm_datos.doc_estadoTipoDocumento_subtipoDocumento.f_str_ejecutarSPFinal(l_str_sp_ejecucionFinal, l_doc_documento.a_int_id, web.f_str_empresaActual(), web.f_int_usuarioActual());
                            }
                            catch (Exception)
                            { }
                        }
                     }
                }
                else
                {
                    l_str_mensaje = Resources.res_mensajes.errorFlujoDocumento;
                }
            }
            else
            {
                // This is the edit path. The returned text is the error message, empty when the
                // update succeeded.
                l_str_mensaje = l_doc_documento.f_strActualizar(null);
            }
            // Contacts are linked only when the save returned no message, at least one contact
            // is selected and the document is stored (a serialized one has no id yet). Their
            // result becomes the message shown below.
            if (string.IsNullOrEmpty(l_str_mensaje) & !string.IsNullOrEmpty(busContactos.ValorSeleccionado) & l_doc_documento.a_int_id != 0)
            {
                // The selector's value is turned into a list of contact ids by f_intV_crearLista,
                // and the links are replaced for this document id.
                l_str_mensaje = new capadatos.samm_datos.doc_documento_contacto(web.f_int_usuarioActual()).f_str_actualizarXdocumento(samm_logica.Miscelanea.f_intV_crearLista(busContactos.ValorSeleccionado), l_doc_documento.a_int_id, web.f_str_empresaActual("doc_documento"), web.f_str_licencia(true));
            }
           

            // Any text from the insert, update, serializer, flow check or contact step is shown
            // after the generic errorGuardar prefix.
            if (!string.IsNullOrEmpty(l_str_mensaje))
            {
                lbl_mensaje.Text = Resources.res_mensajes.errorGuardar + ": " + l_str_mensaje;
            }
            else  
            {
                // The id changes only when an insert produced a new one, so this runs once, right
                // after creation. The hosting page must be a FormularioDocumento, or the cast
                // throws InvalidCastException.
                if (a_int_idRegistroSeleccionado != l_doc_documento.a_int_id)
                {
                    lbl_mensaje.Text = ((FormularioDocumento)Page).s_accionesAlCrearDocumento(a_int_idRegistroDuplicar, l_doc_documento.a_int_id, txt_documento_numero);
                    // Keeping the new id makes the next save take the update path instead of
                    // inserting a second document.
                    a_int_idRegistroSeleccionado = l_doc_documento.a_int_id;
                    s_cambiarEstadoControles();
                }
            }
        }

        #endregion

    }
}
