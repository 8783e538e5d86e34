/*
 * Declares, for the partial classes of two document user controls, the fields that ASP.NET binds
 * to the controls with those IDs in each control's markup, so each field's type must be that
 * control's type. The two classes share the same document fields; the outgoing one adds a receiver
 * lookup and a carrier lookup. The dates use cajaFecha, single ids use buscador and the contact
 * list uses buscadorMultiple.
 */
using System.Web.UI.WebControls;
using samm_web;

namespace samm_componentes
{
    // The controls of controles/seg/doc_documento_requisicion.ascx, as their IDs there.
    public partial class controles_seg_doc_documento_requisicion
    {
        /// <summary>
        /// txt_documento_requisicion is the only field this class has that the other lacks.
        /// </summary>
        protected TextBox txt_documento_requisicion, txt_telefonoEntrega, txt_asunto, txt_solicitante, txt_documento_codigo, txt_documento_numero, txt_subtotal, txt_descuento, txt_iva, txt_total, txt_costo, txt_rentabilidad, txt_trm;
        protected cajaTexto txt_direccionEntrega, txt_observaciones;
        protected cajaFecha fec_fecha_fh, fec_fechaSugerida_fh, fec_fechaCierre_ff, fec_fechaLimite_fh;
        protected buscador bus_sucursal, bus_subtipoDocumento, bus_tercero_cliente, bus_documento, bus_tercero_proveedor, bus_prioridadDocumento, bus_moneda, bus_estadoTipoDocumento, bus_motivoestado;
        protected buscadorMultiple busContactos;
        protected Label lbl_mensaje;
    }

    // The controls of controles/seg/doc_documento_salida.ascx, as their IDs there.
    public partial class controles_seg_doc_documento_salida
    {
        protected TextBox txt_documento_salida, txt_telefonoEntrega, txt_asunto, txt_solicitante, txt_documento_codigo, txt_documento_numero, txt_subtotal, txt_descuento, txt_iva, txt_total, txt_costo, txt_rentabilidad, txt_trm;
        protected cajaTexto txt_direccionEntrega, txt_observaciones;
        protected cajaFecha fec_fecha_fh, fec_fechaSugerida_fh, fec_fechaCierre_ff, fec_fechaLimite_fh;
        /// <summary>
        /// bus_usuario_recibe and bus_tercero_transportador are the fields the tests post and read
        /// back from doc_documento_salida.
        /// </summary>
        protected buscador bus_usuario_recibe, bus_tercero_transportador, bus_sucursal, bus_subtipoDocumento, bus_tercero_cliente, bus_documento, bus_tercero_proveedor, bus_prioridadDocumento, bus_moneda, bus_estadoTipoDocumento, bus_motivoestado;
        protected buscadorMultiple busContactos;
        protected Label lbl_mensaje;
    }
}
