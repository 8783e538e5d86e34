/*
 * Drives the requisition and outgoing-document pages over HTTP as a browser would, then checks
 * what landed in PostgreSQL. Each test posts a form through f_str_guardar, which scrapes the
 * page's input fields, stamps the test's solicitante and a fixed date, then applies the caller's
 * name-value pairs. The HTML it returns can be passed back in to post again on the same record.
 * f_str_mensaje reads the result label, and f_str_valor and f_str_documentos read rows, the latter
 * filtered by the solicitante so a test sees only what it saved. Several tests first seed rows
 * with plain SQL.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using capadatos.samm_datos;
using Npgsql;
using Xunit;

namespace pruebas
{
    /// <summary>
    /// The jobs through the two pages as iniciar.sh serves them, read back from the database. Each
    /// test marks its documents with its own solicitante.
    /// </summary>
    public class PaginasDocumentos
    {
        const string c_str_requisicion = "http://127.0.0.1:8080/formularios/doc/doc_requisicion.aspx";
        const string c_str_salida = "http://127.0.0.1:8080/formularios/doc/doc_documento_salida.aspx";
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own GUID; it goes into
        /// every form the test posts and is the filter of f_str_documentos.
        /// </summary>
        readonly string a_str_solicitante = Guid.NewGuid().ToString();

        /// <summary>Posts the page (got anew when null) with its fields, the given ones changed, and Guardar.</summary>
        string f_str_guardar(string p_str_url, string p_str_pagina, params string[] p_strV_campos)
        {
            using (WebClient l_wcl = new WebClient { Encoding = Encoding.UTF8 })
            {
                NameValueCollection l_nvc = new NameValueCollection();
                // With no page given, a GET fetches a fresh form holding no record; with a page
                // given, its inputs, hidden state included, are posted back, so the server sees
                // one more postback of that same form.
                foreach (Match l_mat in Regex.Matches(p_str_pagina ?? l_wcl.DownloadString(p_str_url), "<input[^>]*>"))
                {
                    // Name and value come from double-quoted attributes and are HTML-decoded; a
                    // missing value posts as empty, and a later input with the same name replaces
                    // an earlier one.
                    l_nvc[WebUtility.HtmlDecode(Regex.Match(l_mat.Value, "name=\"([^\"]*)").Groups[1].Value)] = WebUtility.HtmlDecode(Regex.Match(l_mat.Value, "value=\"([^\"]*)").Groups[1].Value);
                }
                // Set before the caller's pairs, so a test can still override them, as the
                // future-date test does with fec_fecha_fh.
                l_nvc["formulario$txt_solicitante"] = a_str_solicitante;
                l_nvc["formulario$fec_fecha_fh"] = "2026-01-15 10:30";
                // Pairs are name then value and get the formulario$ prefix of the hosted form's
                // controls: ("txt_asunto", "Nueva") posts formulario$txt_asunto=Nueva. An odd
                // count throws IndexOutOfRangeException.
                for (int i = 0; i < p_strV_campos.Length; i += 2)
                {
                    l_nvc["formulario$" + p_strV_campos[i]] = p_strV_campos[i + 1];
                }
                // The reply bytes are decoded as UTF-8 into the next page's HTML, which callers
                // pass back to save again.
                return l_wcl.Encoding.GetString(l_wcl.UploadValues(p_str_url, l_nvc));
            }
        }

        static string f_str_mensaje(string p_str_pagina)
        {
            // An empty label and a page without the label both give an empty string.
            return WebUtility.HtmlDecode(Regex.Match(p_str_pagina, "formulario_lbl_mensaje\">([^<]*)").Groups[1].Value);
        }

        static string f_str_valor(string p_str_sql, params object[] p_objV_valores)
        {
            // A new connection per call, so each seeding statement commits on its own before the
            // page is posted.
            using (NpgsqlConnection l_con = new NpgsqlConnection("Host=127.0.0.1;Database=documentos;Username=documentos;Password=documentos"))
            {
                l_con.Open();
                NpgsqlCommand l_cmd = new NpgsqlCommand(p_str_sql, l_con);
                for (int i = 0; i < p_objV_valores.Length; i++)
                {
                    l_cmd.Parameters.AddWithValue("p" + i, p_objV_valores[i]);
                }
                // First column of the first row; no row and NULL both come back as an empty
                // string, which is also what DDL and inserts without returning give.
                return Convert.ToString(l_cmd.ExecuteScalar());
            }
        }

        /// <summary>The test's documents: "id|prefix+number|state|subject|contacts", one a line.</summary>
        string f_str_documentos()
        {
            // Documents are ordered by id and contacts by id, so posting "5,3" reads back as
            // "3,5". A document without contacts ends in '|', and no documents at all give an
            // empty string.
            return f_str_valor("select string_agg(concat_ws('|', d.id, d.prefijo || d.documento_numero, d.id_estadotipodocumento, d.asunto, coalesce((select string_agg(id_contacto::text, ',' order by id_contacto) from doc_documento_contacto where id_documento=d.id), '')), E'\\n' order by d.id) from doc_documento d where solicitante=@p0", a_str_solicitante);
        }

        [Fact]
        public void CreaRequisicionEnEstadoInicialConNumeroYContactos()
        {
            // Predicted before saving as the next number of subtype 10, the same rule
            // doc_documento.f_strInsertar applies.
            string l_str_numero = f_str_valor("select coalesce(max(documento_numero),0)+1 from doc_documento where id_subtipodocumento=10");
            // State 6 is posted, yet the stored state checked below is 5: on creation the chosen
            // state is not the one saved.
            string l_str_pagina = f_str_guardar(c_str_requisicion, null, "bus_subtipoDocumento", "10", "bus_estadoTipoDocumento", "6", "txt_asunto", "Nueva", "busContactos", "5,3", "txt_documento_requisicion", "Repuestos");

            Assert.Equal("Documento REQ" + l_str_numero + " creado", f_str_mensaje(l_str_pagina));
            Assert.Contains("value=\"" + l_str_numero + "\" name=\"formulario$txt_documento_numero\"", l_str_pagina);
            Assert.Matches("^\\d+\\|REQ" + l_str_numero + "\\|5\\|Nueva\\|3,5$", f_str_documentos());
            Assert.Equal("Repuestos", f_str_valor("select documento_requisicion from doc_documento_requisicion join doc_documento using (id) where solicitante=@p0", a_str_solicitante));
        }

        [Fact]
        public void ActualizaLaMismaRequisicionConSuEstadoYOtrosContactos()
        {
            string l_str_pagina = f_str_guardar(c_str_requisicion, null, "bus_subtipoDocumento", "10", "txt_asunto", "Primera", "busContactos", "3,5");
            string l_str_id = f_str_documentos().Split('|')[0];

            // Posting the returned page keeps the record in the form, so this save updates it:
            // same id, the posted state now kept, and contacts replaced so 3 drops out.
            f_str_guardar(c_str_requisicion, l_str_pagina, "txt_asunto", "Cambiada", "bus_estadoTipoDocumento", "6", "busContactos", "5,8");

            Assert.Matches("^" + l_str_id + "\\|REQ\\d+\\|6\\|Cambiada\\|5,8$", f_str_documentos());
        }

        [Fact]
        public void GuardanElDocumentoConAtributosObligatoriosSinInsertarlo()
        {
            foreach (string l_str_pagina in new[] { "doc_requisicion", "doc_documento_salida" })
            {
                // The page writes the unsaved document here instead of inserting it; the path
                // climbs from the test's output folder to the site's folder.
                string l_str_archivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web/archivos/temp/" + l_str_pagina + "_1");
                // Removing a file from an earlier run makes the read below prove that this save
                // wrote it; File.Delete does nothing when the file is absent.
                File.Delete(l_str_archivo);

                string l_str_respuesta = f_str_guardar("http://127.0.0.1:8080/formularios/doc/" + l_str_pagina + ".aspx", null, "bus_subtipoDocumento", "11", "txt_asunto", "Con atributos", "busContactos", "3,5");

                // The document exists only in the file, still with id 0 since it was never
                // inserted.
                Assert.Equal("", f_str_mensaje(l_str_respuesta));
                Assert.Equal("", f_str_documentos());
                using (FileStream l_fls = File.OpenRead(l_str_archivo))
                {
                    doc_documento l_doc = (doc_documento)new BinaryFormatter().Deserialize(l_fls);
                    Assert.Equal(new object[] { 0, 11, a_str_solicitante }, new object[] { l_doc.a_int_id, l_doc.a_int_id_subtipoDocumento, l_doc.a_str_solicitante });
                }
            }
        }

        [Fact]
        public void CreaRemisionConQuienRecibeYTransportador()
        {
            // As with requisitions, state 4 is posted but the new document is stored in state 3.
            string l_str_pagina = f_str_guardar(c_str_salida, null, "bus_subtipoDocumento", "16", "bus_estadoTipoDocumento", "4", "txt_asunto", "Nueva", "bus_usuario_recibe", "4", "bus_tercero_transportador", "9", "txt_documento_salida", "Despacho");

            Assert.StartsWith("Documento REM", f_str_mensaje(l_str_pagina));
            Assert.Matches("^\\d+\\|REM\\d+\\|3\\|Nueva\\|$", f_str_documentos());
            Assert.Equal("Despacho 4 9", f_str_valor("select concat_ws(' ', documento_salida, id_usuario_recibe, id_tercero_transportador) from doc_documento_salida join doc_documento using (id) where solicitante=@p0", a_str_solicitante));
        }

        [Fact]
        public void ActualizaLaMismaRemisionConElEstadoElegido()
        {
            string l_str_pagina = f_str_guardar(c_str_salida, null, "bus_subtipoDocumento", "16", "txt_asunto", "Primera");
            string l_str_id = f_str_documentos().Split('|')[0];

            // An update, unlike a creation, keeps the posted state 4 and the new carrier.
            f_str_guardar(c_str_salida, l_str_pagina, "txt_asunto", "Cambiada", "bus_estadoTipoDocumento", "4", "bus_tercero_transportador", "12");

            Assert.Matches("^" + l_str_id + "\\|REM\\d+\\|4\\|Cambiada\\|$", f_str_documentos());
            Assert.Equal("12", f_str_valor("select id_tercero_transportador from doc_documento_salida where id=@p0", int.Parse(l_str_id)));
        }

        /// <summary>Dispatches equipment (subtype 15) from the source, given in the URL or the selector, and checks where it went.</summary>
        void s_despacharEquipo(string p_str_origen, bool p_bol_enSelector, string p_str_equipo, string p_str_clienteYSucursal)
        {
            // The source goes either into the query string or into bus_documento, and the other is
            // left empty.
            string l_str_pagina = f_str_guardar(c_str_salida + (p_bol_enSelector ? "" : "?src=" + p_str_origen), null, "bus_subtipoDocumento", "15", "txt_asunto", "Equipo", "bus_documento", p_bol_enSelector ? p_str_origen : "");
            string l_str_id = f_str_documentos().Split('|')[0];

            Assert.StartsWith("Documento SEQ", f_str_mensaje(l_str_pagina));
            Assert.Matches("^\\d+\\|SEQ\\d+\\|4\\|Equipo\\|$", f_str_documentos());
            Assert.Equal(p_str_clienteYSucursal, f_str_valor("select id_tercero || ' ' || id_sucursal from equ_equipo where id=@p0", int.Parse(p_str_equipo)));
            // One traceability row points at the new document, with type 4 and the horometer of
            // 250 that the callers seed on the equipment.
            Assert.Equal("Remisión de salida 4 " + p_str_equipo + " " + p_str_clienteYSucursal + " 250 2026-01-15 10:30:00", f_str_valor("select concat_ws(' ', trazabilidad, id_tipotrazabilidad, id_equipo, id_tercero, id_sucursal, horometro, fecha_ff) from equ_trazabilidad where id_documento=@p0", int.Parse(l_str_id)));
        }

        [Fact]
        public void DespachaElEquipoDeUnaOrdenDeTrabajoAlClienteDelDocumentoQueEllaCita()
        {
            // Equipment at client 1 branch 1, a subtype-10 document of client 70 branch 30, an
            // order of subtype 20 citing it, and the order's equipment link; the equipment must
            // then move to 70 30.
            string l_str_equipo = f_str_valor("insert into equ_equipo (id_tercero, id_sucursal, horometroactual) values (1, 1, 250) returning id");
            string l_str_cliente = f_str_valor("insert into doc_documento (id_subtipodocumento, id_tercero_cliente, id_sucursal) values (10, 70, 30) returning id");
            string l_str_orden = f_str_valor("insert into doc_documento (id_subtipodocumento, id_estadotipodocumento, id_documento) values (20, 1, @p0) returning id", int.Parse(l_str_cliente));
            f_str_valor("insert into doc_documento_ot values (@p0, @p1)", int.Parse(l_str_orden), int.Parse(l_str_equipo));

            s_despacharEquipo(l_str_orden, false, l_str_equipo, "70 30");
        }

        [Fact]
        public void DesdeOtroDocumentoHallaElEquipoEnSuTrazabilidad()
        {
            string l_str_equipo = f_str_valor("insert into equ_equipo (id_tercero, id_sucursal, horometroactual) values (1, 1, 250) returning id");
            string l_str_cliente = f_str_valor("insert into doc_documento (id_subtipodocumento, id_tercero_cliente, id_sucursal) values (10, 71, 31) returning id");
            // Here the equipment is found through a traceability row of the source, which cites a
            // document of client 71 branch 31.
            string l_str_origen = f_str_valor("insert into doc_documento (id_subtipodocumento, id_estadotipodocumento, id_documento) values (16, 3, @p0) returning id", int.Parse(l_str_cliente));
            f_str_valor("insert into equ_trazabilidad (id_equipo, id_documento) values (@p0, @p1)", int.Parse(l_str_equipo), int.Parse(l_str_origen));
            // Adds a flow from subtype 16 state 3 to subtype 15 only when none from 16 exists, so
            // reruns add no duplicates.
            f_str_valor("insert into doc_flujodocumento (id_subtipodocumento_origen, id_estadotipodocumento_origen, id_subtipodocumento_destino) select 16, 3, 15 where not exists (select 1 from doc_flujodocumento where id_subtipodocumento_origen=16)");

            s_despacharEquipo(l_str_origen, true, l_str_equipo, "71 31");
        }

        [Fact]
        public void FechaFuturaOrigenSinFlujoYOrdenSinEquipoNoEscribenNada()
        {
            // These sources have no solicitante, so f_str_documentos never shows them; the first
            // has no flow to subtype 15 and the second no equipment link.
            string l_str_origen = f_str_valor("insert into doc_documento (id_subtipodocumento, id_estadotipodocumento) values (10, 5) returning id");
            string l_str_orden = f_str_valor("insert into doc_documento (id_subtipodocumento, id_estadotipodocumento) values (20, 1) returning id");
            Assert.Equal("Error al guardar: La orden de trabajo no tiene equipo", f_str_mensaje(f_str_guardar(c_str_salida + "?src=" + l_str_orden, null, "bus_subtipoDocumento", "15")));
            foreach (string l_str_url in new[] { c_str_requisicion, c_str_salida })
            {
                // Tomorrow's date overrides the fixed one because the caller's pairs are applied
                // last.
                Assert.Equal("La fecha no puede ser posterior a la actual", f_str_mensaje(f_str_guardar(l_str_url, null, "bus_subtipoDocumento", "16", "fec_fecha_fh", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm"))));
                Assert.Equal("Error al guardar: El flujo de documentos no permite crear este documento desde el documento origen", f_str_mensaje(f_str_guardar(l_str_url + "?src=" + l_str_origen, null, "bus_subtipoDocumento", "15")));
            }
            Assert.Equal("", f_str_documentos());
        }

        [Fact]
        public void ElProcedimientoFinalDeLaTransicionCorreUnaVezParaElDocumentoNuevo()
        {
            // Each run of the procedure appends one bracketed eid and user to the document's
            // observations.
            f_str_valor("create or replace procedure sp_prueba_creacion(p_id int, p_eid text, p_usuario int) language sql as $$ update doc_documento set observaciones = concat(observaciones, '[', p_eid, ' ', p_usuario, ']') where id = p_id $$");
            // The finally below clears the name again even when the post throws, so later tests
            // run no procedure.
            f_str_valor("update doc_estadotipodocumento_subtipodocumento set sp_ejecucionfinal='sp_prueba_creacion' where id_estadotipodocumento_destino=5");
            try
            {
                f_str_guardar(c_str_requisicion, null, "bus_subtipoDocumento", "10", "txt_observaciones", "Nueva");
            }
            finally
            {
                f_str_valor("update doc_estadotipodocumento_subtipodocumento set sp_ejecucionfinal='' where id_estadotipodocumento_destino=5");
            }
            // One bracket proves one run, with eid and user both 1; a second document would add a
            // ';'.
            Assert.Equal("Nueva[1 1]", f_str_valor("select string_agg(observaciones, ';') from doc_documento where solicitante=@p0", a_str_solicitante));
        }
    }
}
