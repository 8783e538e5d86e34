<%@ Page Language="C#" Inherits="samm_web.FormularioDocumento" %>
<%@ Register TagPrefix="uc" TagName="formulario" Src="~/controles/seg/doc_documento_requisicion.ascx" %>
<script runat="server">
    void s_guardar(object sender, EventArgs e)
    {
        formulario.s_guardarFormulario();
    }
</script>
<html>
<head><meta charset="utf-8" /></head>
<body>
    <form runat="server">
        <uc:formulario ID="formulario" runat="server" />
        <asp:Button ID="btn_guardar" runat="server" Text="Guardar" OnClick="s_guardar" />
    </form>
</body>
</html>
