/*
 * Turns the fields of an outgoing-document form into a doc_documento_salida record, then inserts
 * it when a_int_idRegistroSeleccionado is 0 or updates it otherwise. A new document gets its
 * initial status from its subtype and is checked against the document flow of its source document,
 * which comes from the "src" query string when present. If the subtype has mandatory attributes,
 * the record is serialized to a temp file instead of inserted. After a successful save, the
 * selected contacts are linked. For subtype 15, an equipment traceability movement is recorded
 * through f_str_generarTrazabilidad and the document moves to the "CER" status. Errors travel as
 * strings: empty means success, and anything else ends up in lbl_mensaje.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using capadatos;

namespace samm_componentes
{
    public partial class controles_seg_doc_documento_salida:samm_web.formularioASCX 
    {

        public void s_guardarFormulario()
        {
            capadatos.samm_datos.doc_documento objDocumento;
            capadatos.samm_datos.doc_documento_salida objDocProg;
            // Built from the selected record id and the current user. That id is 0 while the form
            // creates a new document, which picks insert over update further down.
            objDocProg = new capadatos.samm_datos.doc_documento_salida(a_int_idRegistroSeleccionado, samm_web.web.f_int_usuarioActual());

            // Empty means success. Each later step that can fail replaces this value or appends to
            // it, and its final value picks the message shown.
            string str_strError = "";
            objDocProg.a_str_documento_salida = txt_documento_salida.Text;
            objDocProg.a_str_telefonoEntrega = txt_telefonoEntrega.Text;
            objDocProg.a_str_direccionEntrega = txt_direccionEntrega.Texto;
            objDocProg.a_str_asunto = txt_asunto.Text;
            objDocProg.a_str_observaciones = txt_observaciones.Texto;
            objDocProg.a_str_solicitante = txt_solicitante.Text;

            // For every lookup, -1 means nothing is selected. The property is then left untouched
            // rather than cleared, so an edit keeps the stored value.
            if (bus_usuario_recibe.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_usuario_recibe = bus_usuario_recibe.ValorSeleccionado;
            }
            if (bus_tercero_transportador.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_tercero_transportador = bus_tercero_transportador.ValorSeleccionado;
            }
            if (bus_sucursal.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_sucursal = bus_sucursal.ValorSeleccionado;
            }

            objDocProg.a_str_documento_codigo = txt_documento_codigo.Text;
            // An empty box skips the number. Text that is not an integer makes Convert.ToInt32
            // throw a FormatException before anything is saved.
            if (txt_documento_numero.Text != "")
            {
                objDocProg.a_int_documento_numero = Convert.ToInt32(txt_documento_numero.Text);
            }
            // The prefix follows the selected subtype; with nothing selected (-1) the loaded one stays.
            if (bus_subtipoDocumento.ValorSeleccionado != -1)
            {
                objDocProg.a_str_prefijo = new capadatos.samm_datos.doc_subtipoDocumento(bus_subtipoDocumento.ValorSeleccionado, -1).a_str_prefijo;
            }

            if (txt_subtotal.Text != "")
            {
                objDocProg.a_dbl_subtotal = Convert.ToDouble(txt_subtotal.Text);
            }
            else
            {
                objDocProg.a_dbl_subtotal = 0;
            }
            if (txt_descuento.Text != "")
            {
                objDocProg.a_dbl_descuento = Convert.ToDouble(txt_descuento.Text);
            }
            else
            {
                objDocProg.a_dbl_descuento = 0;
            }
            if (txt_iva.Text != "")
            {
                objDocProg.a_dbl_iva = Convert.ToDouble(txt_iva.Text);
            }
            else
            {
                objDocProg.a_dbl_iva = 0;
            }
            if (txt_total.Text != "")
            {
                objDocProg.a_dbl_total = Convert.ToDouble(txt_total.Text);
            }
            else
            {
                objDocProg.a_dbl_total = 0;
            }
            if (txt_costo.Text != "")
            {
                objDocProg.a_dbl_costo = Convert.ToDouble(txt_costo.Text);
            }
            else
            {
                objDocProg.a_dbl_costo = 0;
            }
            if (txt_rentabilidad.Text != "")
            {
                objDocProg.a_dbl_rentabilidad = Convert.ToDouble(txt_rentabilidad.Text);
            }
            else
            {
                objDocProg.a_dbl_rentabilidad = 0;
            }
            if (txt_trm.Text != "")
            {
                objDocProg.a_dbl_trm = Convert.ToDouble(txt_trm.Text);
            }
            else
            {
                objDocProg.a_dbl_trm = 0;
            }

            if (fec_fecha_fh.Texto != "")
            {
                // The document date may not be in the future. A later date shows fechaInvalida and
                // returns before any insert or update, so nothing is stored.
                if (fec_fecha_fh.FechaSeleccionada <= DateTime.Now)
                {
                    objDocProg.a_dat_fecha_fh = fec_fecha_fh.FechaSeleccionada;
                    // Clears a date message left by an earlier postback.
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
                objDocProg.a_dat_fechaSugerida_fh = fec_fechaSugerida_fh.FechaSeleccionada;
            }
            if (fec_fechaCierre_ff.Texto != "")
            {
                objDocProg.a_dat_fechaCierre_ff = fec_fechaCierre_ff.FechaSeleccionada;
            }
            if (fec_fechaLimite_fh.Texto != "")
            {
                objDocProg.a_dat_fechaLimite_fh = fec_fechaLimite_fh.FechaSeleccionada;
            }

            // The subtype set here drives the insert path: the initial status, the flow check and
            // the subtype-15 handling all read a_int_id_subtipoDocumento.
            if (bus_subtipoDocumento.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_subtipoDocumento = bus_subtipoDocumento.ValorSeleccionado;
            }
            if(bus_tercero_cliente.ValorSeleccionado !=-1)
			{
				objDocProg.a_int_id_tercero_cliente= bus_tercero_cliente.ValorSeleccionado;
			}
            if (bus_documento.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_documento = bus_documento.ValorSeleccionado;
            }
            if (bus_tercero_proveedor.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_tercero_proveedor = bus_tercero_proveedor.ValorSeleccionado;
            }
            if (bus_prioridadDocumento.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_prioridadDocumento = bus_prioridadDocumento.ValorSeleccionado;
            }
            if (bus_moneda.ValorSeleccionado != -1)
            {
                objDocProg.a_int_id_moneda = bus_moneda.ValorSeleccionado;
            }
            
			if(bus_estadoTipoDocumento.ValorSeleccionado !=-1)
			{
				objDocProg.a_int_id_estadoTipoDocumento=bus_estadoTipoDocumento.ValorSeleccionado;
			}
			if(bus_motivoestado.ValorSeleccionado !=-1)
			{
				objDocProg.a_int_id_motivoestado=bus_motivoestado.ValorSeleccionado;
			}
            //registrar el documento
            if (a_int_idRegistroSeleccionado == 0)
            {
                // On insert, a "src" query string value overrides any source document picked in
                // bus_documento.
                if (!string.IsNullOrEmpty(Request.QueryString["src"]))
                {
                    objDocProg.a_int_id_documento = Convert.ToInt32(Request.QueryString["src"]);
                }
                // New documents always start in the subtype's initial status, so the status and
                // reason lookups above only take effect when updating.
                objDocProg.a_int_id_estadoTipoDocumento = samm_logica.Documento.f_int_estadoInicial((samm_logica.enu_subTipoDocumento)objDocProg.a_int_id_subtipoDocumento, samm_web.web.f_str_empresaActual("doc_estadotipodocumento"));
                // The source document's subtype and status, with the new subtype, decide whether
                // this flow is allowed; errorReplicando rejects the save with errorFlujoDocumento.
                capadatos.samm_datos.doc_documento objDocOrigen = new capadatos.samm_datos.doc_documento(objDocProg.a_int_id_documento, samm_web.web.f_int_usuarioActual());
                samm_logica.enu_replicarItems valReplicaItemsFlujo = samm_logica.Documento.f_int_validaReplicarItemsEnFlujoDocumento(objDocOrigen.a_int_id_subtipoDocumento, objDocOrigen.a_int_id_estadoTipoDocumento, Convert.ToString(objDocProg.a_int_id_subtipoDocumento), samm_web.web.f_str_empresaActual("doc_flujoDocumento"));
                //valida si esta replicando informacion 
                if (valReplicaItemsFlujo != samm_logica.enu_replicarItems.errorReplicando)
                {
                    // A source work order without equipment (id 0) yields the "OTsinEquipo"
                    // message, and nothing is saved.
                    if (objDocProg.a_int_id_subtipoDocumento == 15 && objDocOrigen.a_int_id_tipodocumento() == (int)samm_logica.enu_tipoDocumento.tp2ordenTrabajo && new capadatos.samm_datos.doc_documento_ot(objDocOrigen.a_int_id, -1).a_int_id_equipo == 0)
                    {
                        // The saved-state code below still runs with this message, but because it
                        // is not empty, the contacts and post-creation steps are skipped.
                        str_strError = samm_web.web.f_str_textoDesdeArchivoRecurso("res_etiquetas_doc", "OTsinEquipo");
                    }
                    else if (samm_logica.Documento.f_bol_documentoConAtributosObligatorios(objDocProg.a_int_id_subtipoDocumento, samm_web.web.f_str_empresaActual()))
                    {
                        // Marks the form as waiting for the mandatory-attributes step and keeps
                        // the document out of the database by serializing objDocProg instead.
                        a_str_argumento = "inc_datosEquipo";
                        a_bln_atributoObligatorio = true;
                        string str_url = Request.RawUrl;
                        // The file name is the URL segment from "doc_" up to ".aspx", plus "_" and
                        // the user id. For example, "/app/doc/doc_salida.aspx?id=0" with user 42
                        // gives "doc_salida_42". The raw URL must contain "doc_" before ".aspx"
                        // for Substring to succeed. The serializer's return value becomes the
                        // error string.
                        str_strError = new samm_logica.Serializador().f_str_serializar(HttpContext.Current.Server.MapPath("../../archivos/temp/"), str_url.Substring(str_url.IndexOf("doc_"), str_url.IndexOf(".aspx") - str_url.IndexOf("doc_")) + "_" + Convert.ToString(samm_web.web.f_int_usuarioActual()), objDocProg);
                    }
                    else
                    {
                        a_str_argumento = "";
                        DataTable dtt;
                        string str_SpEjecucionFinal = "";
                        // Finds the active transition whose destination is the initial status.
                        // Only the first row is used. With no rows, the final stored procedure
                        // name stays empty.
                        dtt = capadatos.samm_datos.doc_estadoTipoDocumento_subtipoDocumento.f_dttdoc_estadoTipoDocumento_subtipoDocumentos("active=1 and  id_estadotipodocumento_destino in (" + Convert.ToString(objDocProg.a_int_id_estadoTipoDocumento) + ")", "", "", "");
                        // Only the first matching transition supplies the final procedure name.
                        if (dtt.Rows.Count > 0)
                        {
                            str_SpEjecucionFinal = Convert.ToString(dtt.Rows[0]["sp_ejecucionfinal"]);
                        }
                        // On success, objDocProg.a_int_id holds the new id, which the final
                        // procedure, contacts and post-creation steps below all use.
                        str_strError = objDocProg.f_strInsertar(samm_web.web.f_str_licencia(true), samm_web.web.f_str_empresaActual(), null);

                        if (str_strError == "")
                        {
                            // Any exception from the final procedure is discarded, so the insert
                            // still counts as successful and no message is shown.
                            try
                            {
                                capadatos.samm_datos.doc_estadoTipoDocumento_subtipoDocumento.f_str_ejecutarSPFinal(str_SpEjecucionFinal, objDocProg.a_int_id, samm_web.web.f_str_empresaActual(), samm_web.web.f_int_usuarioActual());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    str_strError = Resources.res_mensajes.errorFlujoDocumento;
                }
            }
            else
            {
                // Updates skip the initial status, the flow check, serialization and the final
                // procedure.
                str_strError = objDocProg.f_strActualizar(null);
            }
            // Contacts are linked only when the save reported no error, some contact is
            // selected and the document is stored (a serialized one has no id yet).
            if (str_strError == "" & busContactos.ValorSeleccionado!="" & objDocProg.a_int_id != 0)
            {
                // The selector's value is turned into a list of ids by f_intV_crearLista and
                // applied to this document. Its result replaces the error string.
                capadatos.samm_datos.doc_documento_contacto objCon = new capadatos.samm_datos.doc_documento_contacto(samm_web.web.f_int_usuarioActual());
                str_strError = objCon.f_str_actualizarXdocumento(samm_logica.Miscelanea.f_intV_crearLista(busContactos.ValorSeleccionado), objDocProg.a_int_id,samm_web.web.f_str_empresaActual("doc_documento"),samm_web.web.f_str_licencia(true));
            }
            if (str_strError != "")
            {
                lbl_mensaje.Text = Resources.res_mensajes.errorGuardar + ": " + str_strError;  
            }
            else
            {
                // The ids differ only when an insert produced a new id. After an update they
                // match, and after serialization both stay 0, so those cases end here.
                if (a_int_idRegistroSeleccionado != objDocProg.a_int_id)
                {
                    if (objDocProg.a_int_id_subtipoDocumento == 15)
                    {
                        // Uses the source document id and the new document id. Its result is kept
                        // in str_strError so that a failure can be shown after the creation
                        // message.
                        str_strError = f_str_generarTrazabilidad(objDocProg.a_int_id_documento, objDocProg.a_int_id);
                    }
                    // si se produce una replica de informacion
                    lbl_mensaje.Text = ((samm_web.FormularioDocumento)this.Page).s_accionesAlCrearDocumento(a_int_idRegistroDuplicar,objDocProg.a_int_id,txt_documento_numero);
                    if (objDocProg.a_int_id_subtipoDocumento == 15)
                    {
                        // Reloads the stored document so that it can be passed by ref to the
                        // status change. Any error from that change is appended to a traceability
                        // error rather than replacing it.
                        objDocumento = new capadatos.samm_datos.doc_documento(objDocProg.a_int_id, samm_web.web.f_int_usuarioActual());
                        str_strError += new samm_logica.Documento().f_str_cambiarEstadoDocumento(ref objDocumento, samm_logica.Documento.f_int_estadoDocumento("CER", 6, objDocProg.f_str_getEid()), samm_web.web.f_str_empresaActual(), samm_web.web.f_str_licencia(true), samm_web.web.f_int_usuarioActual(), samm_web.web.f_str_empresaActual(), samm_web.web.f_str_empresaActual(), "", DateTime.MinValue, true, null, null, null);
                    }
                    // The document exists, so a failed movement or status change is shown after
                    // the creation message.
                    if (str_strError != "")
                    {
                        lbl_mensaje.Text += ". " + Resources.res_mensajes.errorGuardar + ": " + str_strError;
                    }
                    // Storing the new id makes later postbacks take the update branch instead of
                    // inserting a second document.
                    a_int_idRegistroSeleccionado = objDocProg.a_int_id;
                    s_cambiarEstadoControles();
                }
            }
        }
        
        //alimentar el equipo y el cliente segun la generacion de un mantenimiento preventivo
        public string f_str_generarTrazabilidad(int p_int_idOT, int p_int_idDocsalida)
        {
            string str_resultado;
            capadatos.samm_datos.doc_documento objDoc;
            capadatos.samm_datos.equ_equipo objEquipo;
            capadatos.samm_datos.doc_documento_ot objdOT;
            capadatos.samm_datos.equ_trazabilidad objTrazabilidad;

            // p_int_idOT is the outgoing document's source document. An empty result means success
            // or that no equipment was found.
            objTrazabilidad = new capadatos.samm_datos.equ_trazabilidad(samm_web.web.f_int_usuarioActual());
            objEquipo = null;
            objDoc = new capadatos.samm_datos.doc_documento(p_int_idOT, -1);
            // capturo el documento original en la salida
            if (objDoc.a_int_id_tipodocumento() == (int)samm_logica.enu_tipoDocumento.tp2ordenTrabajo)
            {
                objEquipo = new capadatos.samm_datos.equ_equipo(new capadatos.samm_datos.doc_documento_ot(p_int_idOT, -1).a_int_id_equipo, samm_web.web.f_int_usuarioActual());
            }
            else
            {
                DataTable dttDocOTTra = capadatos.samm_datos.equ_trazabilidad.f_dttequ_trazabilidades("active=1 and id_documento in (" + Convert.ToString(p_int_idOT) + ")", "", "", "");
                if (dttDocOTTra.Rows.Count > 0)
                {
                    objEquipo = new capadatos.samm_datos.equ_equipo(Convert.ToInt32(dttDocOTTra.Rows[0]["id_equipo"]), samm_web.web.f_int_usuarioActual());
                }
            }
            // Client and branch come from the OT record of the source document's own source, one
            // level further back. For example, outgoing 300 from OT 200 whose source is 100 takes
            // the equipment from 200 and the client and branch from 100.
            objdOT = new capadatos.samm_datos.doc_documento_ot(objDoc.a_int_id_documento, -1);
            if (objEquipo != null)
            {
                objEquipo.a_int_id_tercero = objdOT.a_int_id_tercero_cliente;
                objEquipo.a_int_id_sucursal = objdOT.a_int_id_sucursal;
                // The update's result string is not checked or returned.
                objEquipo.f_strActualizar(null);
            }

            // The movement is recorded only for resolved equipment with a positive id. Otherwise
            // the method returns "".
            if (objEquipo != null && objEquipo.a_int_id > 0)
            {
                objTrazabilidad.a_bol_esSoporte = false;
                // The movement is dated with the form's document date and takes the equipment's
                // current hour-meter reading, with the client and branch just copied onto it.
                objTrazabilidad.a_dat_fecha_ff = fec_fecha_fh.FechaSeleccionada;
                objTrazabilidad.a_dbl_horometro = objEquipo.a_dbl_horometroActual;
                objTrazabilidad.a_int_id_equipo = objEquipo.a_int_id;
                objTrazabilidad.a_int_id_sucursal = objEquipo.a_int_id_sucursal;
                objTrazabilidad.a_int_id_tercero = objEquipo.a_int_id_tercero;
                objTrazabilidad.a_str_trazabilidad = "Remisión de salida";
                objTrazabilidad.a_int_id_documento = p_int_idDocsalida;
                objTrazabilidad.a_int_id_tipoTrazabilidad = (int)samm_logica.enu_tipoTrazabilidad.t4generacionDocumento;
                // The registration result string is returned unchanged to the caller.
                str_resultado = samm_logica.Equipo.f_str_regMovimiento(objTrazabilidad, objEquipo, samm_web.web.f_str_licencia(true), samm_web.web.f_str_empresaActual("equ_equipo"));
            }
            else
            {
                str_resultado = "";
            }
            return str_resultado;
        }
    }
}
