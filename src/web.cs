// The web base of the forms. web.f_int_usuarioActual() is a stand-in for a sign-in, which this program has not:
// it reads the user from web.config.
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace samm_web
{
    public enum enu_estadoFormulario { Creacion, Edicion }

    /// <summary>A form of one record; what it holds is kept across postbacks.</summary>
    public class formularioASCX : UserControl
    {
        public int a_int_idRegistroSeleccionado { get { return (int)(ViewState["idRegistroSeleccionado"] ?? 0); } set { ViewState["idRegistroSeleccionado"] = value; } }
        public int a_int_idRegistroDuplicar { get { return (int)(ViewState["idRegistroDuplicar"] ?? 0); } set { ViewState["idRegistroDuplicar"] = value; } }
        public enu_estadoFormulario a_enu_estadoFormulario { get { return (enu_estadoFormulario)(ViewState["estadoFormulario"] ?? enu_estadoFormulario.Creacion); } set { ViewState["estadoFormulario"] = value; } }
        public string a_str_argumento { get { return (string)ViewState["argumento"] ?? ""; } set { ViewState["argumento"] = value; } }
        public bool a_bln_atributoObligatorio { get { return (bool)(ViewState["atributoObligatorio"] ?? false); } set { ViewState["atributoObligatorio"] = value; } }

        /// <summary>A form that holds a record is in edit mode.</summary>
        public void s_cambiarEstadoControles()
        {
            a_enu_estadoFormulario = a_int_idRegistroSeleccionado != 0 ? enu_estadoFormulario.Edicion : enu_estadoFormulario.Creacion;
        }
    }

    /// <summary>A page that hosts a document form.</summary>
    public class FormularioDocumento : Page
    {
        /// <summary>Shows the new document's number and gives the message of its creation.</summary>
        public string s_accionesAlCrearDocumento(int p_int_idDuplicar, int p_int_idNuevo, TextBox p_txt_numero)
        {
            capadatos.samm_datos.doc_documento l_doc = new capadatos.samm_datos.doc_documento(p_int_idNuevo, web.f_int_usuarioActual());
            p_txt_numero.Text = l_doc.a_int_documento_numero.ToString();
            return string.Format(web.f_str_textoDesdeArchivoRecurso("res_mensajes", "documentoCreado"), l_doc.a_str_prefijo + l_doc.a_int_documento_numero);
        }
    }

    public static class web
    {
        /// <summary>Stand-in: this program has no sign-in, so the user is the one set in web.config.</summary>
        public static int f_int_usuarioActual()
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings["usuarioActual"]);
        }

        public static string f_str_empresaActual()
        {
            return ConfigurationManager.AppSettings["empresaActual"];
        }

        public static string f_str_empresaActual(string p_str_tabla)
        {
            return f_str_empresaActual();
        }

        public static string f_str_licencia(bool p_bol_completa)
        {
            return ConfigurationManager.AppSettings["licencia"];
        }

        public static string f_str_textoDesdeArchivoRecurso(string p_str_archivo, string p_str_clave)
        {
            return Convert.ToString(HttpContext.GetGlobalResourceObject(p_str_archivo, p_str_clave));
        }
    }

    /// <summary>A text box read through Texto.</summary>
    public class cajaTexto : TextBox
    {
        public string Texto { get { return Text; } }
    }

    /// <summary>A date box; text that is no date reads as DateTime.MinValue.</summary>
    public class cajaFecha : cajaTexto
    {
        public DateTime FechaSeleccionada { get { DateTime l_dat; DateTime.TryParse(Text, out l_dat); return l_dat; } }
    }

    /// <summary>A lookup that takes an id; empty means nothing chosen (-1).</summary>
    public class buscador : TextBox
    {
        public int ValorSeleccionado { get { return Text == "" ? -1 : Convert.ToInt32(Text); } }
    }

    /// <summary>A lookup that takes several ids, such as "3,5".</summary>
    public class buscadorMultiple : TextBox
    {
        public string ValorSeleccionado { get { return Text; } }
    }
}

namespace samm_recursos
{
}

namespace Resources
{
    /// <summary>
    /// The texts of App_GlobalResources/res_mensajes.resx. Internal, so that it does not clash with
    /// the class of the same name that the site compiles from that file.
    /// </summary>
    internal static class res_mensajes
    {
        public static string fechaInvalida { get { return samm_web.web.f_str_textoDesdeArchivoRecurso("res_mensajes", "fechaInvalida"); } }
        public static string errorFlujoDocumento { get { return samm_web.web.f_str_textoDesdeArchivoRecurso("res_mensajes", "errorFlujoDocumento"); } }
        public static string errorGuardar { get { return samm_web.web.f_str_textoDesdeArchivoRecurso("res_mensajes", "errorGuardar"); } }
    }
}
