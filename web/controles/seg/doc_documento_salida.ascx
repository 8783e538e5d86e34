<%@ Control Language="C#" Inherits="samm_componentes.controles_seg_doc_documento_salida" %>
<p><asp:Label ID="lbl_mensaje" runat="server" /></p>
<p>Subtipo <doc:buscador ID="bus_subtipoDocumento" runat="server" />
Código <asp:TextBox ID="txt_documento_codigo" runat="server" />
Número <asp:TextBox ID="txt_documento_numero" runat="server" />
Estado <doc:buscador ID="bus_estadoTipoDocumento" runat="server" />
Motivo <doc:buscador ID="bus_motivoestado" runat="server" /></p>
<p>Remisión <asp:TextBox ID="txt_documento_salida" runat="server" />
Asunto <asp:TextBox ID="txt_asunto" runat="server" />
Solicitante <asp:TextBox ID="txt_solicitante" runat="server" />
Recibe <doc:buscador ID="bus_usuario_recibe" runat="server" />
Transportador <doc:buscador ID="bus_tercero_transportador" runat="server" /></p>
<p>Fecha <doc:cajaFecha ID="fec_fecha_fh" runat="server" />
Sugerida <doc:cajaFecha ID="fec_fechaSugerida_fh" runat="server" />
Cierre <doc:cajaFecha ID="fec_fechaCierre_ff" runat="server" />
Límite <doc:cajaFecha ID="fec_fechaLimite_fh" runat="server" /></p>
<p>Cliente <doc:buscador ID="bus_tercero_cliente" runat="server" />
Proveedor <doc:buscador ID="bus_tercero_proveedor" runat="server" />
Sucursal <doc:buscador ID="bus_sucursal" runat="server" />
Documento origen <doc:buscador ID="bus_documento" runat="server" />
Prioridad <doc:buscador ID="bus_prioridadDocumento" runat="server" />
Moneda <doc:buscador ID="bus_moneda" runat="server" />
Contactos <doc:buscadorMultiple ID="busContactos" runat="server" /></p>
<p>Teléfono de entrega <asp:TextBox ID="txt_telefonoEntrega" runat="server" />
Dirección de entrega <doc:cajaTexto ID="txt_direccionEntrega" runat="server" /></p>
<p>Subtotal <asp:TextBox ID="txt_subtotal" runat="server" />
Descuento <asp:TextBox ID="txt_descuento" runat="server" />
IVA <asp:TextBox ID="txt_iva" runat="server" />
Total <asp:TextBox ID="txt_total" runat="server" />
Costo <asp:TextBox ID="txt_costo" runat="server" />
Rentabilidad <asp:TextBox ID="txt_rentabilidad" runat="server" />
TRM <asp:TextBox ID="txt_trm" runat="server" /></p>
<p>Observaciones <doc:cajaTexto ID="txt_observaciones" runat="server" TextMode="MultiLine" /></p>
