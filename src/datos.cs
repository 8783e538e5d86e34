/*
 * Maps C# classes onto PostgreSQL rows by reflection. Every class between a concrete type and
 * registro is one table, base-most first, and every public field it declares is a column named
 * from the field. The constructor loads each table's row for the id; saving inserts or updates the
 * tables in the same order, so a child row reuses the id the base table returned. The static
 * helpers run SQL with positional @p parameters, either on a new connection from the "conexion"
 * string or on a caller's transaction, and the other classes here build their queries on them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace capadatos.samm_datos
{
    /// <summary>
    /// A row of PostgreSQL. Each class from here down is a table named like the class in lower
    /// case, with the same id; each public field a_xxx_nombre is its column "nombre". The first
    /// table of a class also holds the company (eid).
    /// </summary>
    [Serializable]
    public abstract class registro
    {
        /// <summary>
        /// Declared on registro, which is never scanned for columns, so it is written and read only
        /// through the explicit id handling below.
        /// </summary>
        public int a_int_id;
        /// <summary>
        /// Private, so not a mapped field; it is filled from an "eid" column and written only when
        /// the base row is inserted.
        /// </summary>
        string a_str_eid = "";

        /// <summary>
        /// Reads every table of the type, base first; with no row in any of them, every field keeps
        /// its default and a_int_id stays 0.
        /// </summary>
        protected registro(int p_int_id, int p_int_usuario)
        {
            foreach (Type l_typ in f_lstTablas())
            {
                DataTable l_dtt = f_dtt_consultar("select * from " + l_typ.Name.ToLower() + " where id=@p0", p_int_id);
                // A missing row skips only that table, so the fields of other tables can still
                // load.
                if (l_dtt.Rows.Count == 0)
                {
                    continue;
                }
                a_int_id = p_int_id;
                foreach (DataColumn l_col in l_dtt.Columns)
                {
                    object l_obj_valor = l_dtt.Rows[0][l_col];
                    // Columns without a matching field, such as id, are ignored.
                    FieldInfo l_fld = f_fldCampos(l_typ).FirstOrDefault(f => f_str_columna(f) == l_col.ColumnName);
                    if (l_col.ColumnName == "eid" && l_obj_valor != DBNull.Value)
                    {
                        a_str_eid = l_obj_valor.ToString();
                    }
                    else if (l_fld != null && l_obj_valor != DBNull.Value)
                    {
                        // NULL columns leave the default (0, null or DateTime.MinValue); others
                        // are converted to the field's type.
                        l_fld.SetValue(this, Convert.ChangeType(l_obj_valor, l_fld.FieldType));
                    }
                }
            }
        }

        public string f_str_getEid()
        {
            return a_str_eid;
        }

        public virtual string f_strInsertar(string p_str_licencia, string p_str_eid, NpgsqlTransaction p_trn)
        {
            return f_str_guardar(true, p_str_eid, p_trn);
        }

        public string f_strActualizar(NpgsqlTransaction p_trn)
        {
            return f_str_guardar(false, a_str_eid, p_trn);
        }

        string f_str_guardar(bool p_bol_insertar, string p_str_eid, NpgsqlTransaction p_trn)
        {
            try
            {
                foreach (Type l_typ in f_lstTablas())
                {
                    List<string> l_lstColumnas = f_fldCampos(l_typ).Select(f_str_columna).ToList();
                    List<object> l_lstValores = f_fldCampos(l_typ).Select(f => f.GetValue(this)).ToList();
                    // A new row of the first table gets its id from the table and its company;
                    // any other row is written under the id already held.
                    bool l_bol_nuevoBase = p_bol_insertar && l_typ.BaseType == typeof(registro);
                    // On update, id is the last parameter and also the key, e.g. "update
                    // doc_documento_requisicion set (documento_requisicion,id) = row(@p0,@p1)
                    // where id=@p1".
                    l_lstColumnas.Add(l_bol_nuevoBase ? "eid" : "id");
                    l_lstValores.Add(l_bol_nuevoBase ? (object)p_str_eid : a_int_id);
                    string l_str_columnas = string.Join(",", l_lstColumnas);
                    string l_str_parametros = string.Join(",", l_lstColumnas.Select((c, i) => "@p" + i));
                    // An update of a missing row changes nothing and raises no error.
                    object l_obj_id = f_obj_consultarValor(p_trn, p_bol_insertar
                        ? "insert into " + l_typ.Name.ToLower() + " (" + l_str_columnas + ") values (" + l_str_parametros + ") returning id"
                        : "update " + l_typ.Name.ToLower() + " set (" + l_str_columnas + ") = row(" + l_str_parametros + ") where id=@p" + (l_lstColumnas.Count - 1), l_lstValores.ToArray());
                    if (p_bol_insertar)
                    {
                        // The base insert returns the table's new id, which the child tables then
                        // receive as their id.
                        a_int_id = Convert.ToInt32(l_obj_id);
                    }
                }
                a_str_eid = p_str_eid;
                return "";
            }
            catch (Exception ex)
            {
                // Rows already written stay unless the caller's transaction rolls back; with no
                // transaction each statement commits on its own connection.
                return ex.Message;
            }
        }

        List<Type> f_lstTablas()
        {
            List<Type> l_lstTablas = new List<Type>();
            // Walks up to registro, inserting at the front, so doc_documento_salida gives
            // [doc_documento, doc_documento_salida].
            for (Type l_typ = GetType(); l_typ != typeof(registro); l_typ = l_typ.BaseType)
            {
                l_lstTablas.Insert(0, l_typ);
            }
            return l_lstTablas;
        }

        static FieldInfo[] f_fldCampos(Type p_typ)
        {
            // DeclaredOnly keeps each table to its own class's fields, not inherited ones.
            return p_typ.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        }

        static string f_str_columna(FieldInfo p_fld)
        {
            // Drops the prefix up to the second underscore: "a_int_id_subtipoDocumento" has it at
            // index 5, giving "id_subtipodocumento".
            return p_fld.Name.Substring(p_fld.Name.IndexOf('_', 2) + 1).ToLower();
        }

        public static object f_obj_consultarValor(NpgsqlTransaction p_trn, string p_str_sql, params object[] p_objV_valores)
        {
            return f_obj_ejecutar(p_trn, p_str_sql, p_objV_valores, c => c.ExecuteScalar());
        }

        public static DataTable f_dtt_consultar(string p_str_sql, params object[] p_objV_valores)
        {
            return (DataTable)f_obj_ejecutar(null, p_str_sql, p_objV_valores, c =>
            {
                DataTable l_dtt = new DataTable();
                // Load reads every row before the connection is disposed.
                l_dtt.Load(c.ExecuteReader());
                return l_dtt;
            });
        }

        /// <summary>The rows of the table that match the caller's filter, by id unless an order is given.</summary>
        public static DataTable f_dtt_listar(string p_str_tabla, string p_str_filtro, string p_str_orden)
        {
            // Filter and order are pasted in as SQL text, so the filter must be a non-empty
            // condition; an empty order sorts by id.
            return f_dtt_consultar("select * from " + p_str_tabla + " where " + p_str_filtro + " order by " + (p_str_orden == "" ? "id" : p_str_orden));
        }

        static object f_obj_ejecutar(NpgsqlTransaction p_trn, string p_str_sql, object[] p_objV_valores, Func<NpgsqlCommand, object> p_fun)
        {
            // A caller's transaction lends its connection, which is neither opened nor disposed
            // here.
            NpgsqlConnection l_con = p_trn != null ? p_trn.Connection : new NpgsqlConnection(ConfigurationManager.ConnectionStrings["conexion"].ConnectionString);
            try
            {
                if (p_trn == null)
                {
                    l_con.Open();
                }
                NpgsqlCommand l_cmd = new NpgsqlCommand(p_str_sql, l_con, p_trn);
                for (int i = 0; i < p_objV_valores.Length; i++)
                {
                    // A null value is bound as SQL NULL.
                    l_cmd.Parameters.AddWithValue("p" + i, p_objV_valores[i] ?? DBNull.Value);
                }
                return p_fun(l_cmd);
            }
            finally
            {
                if (p_trn == null)
                {
                    l_con.Dispose();
                }
            }
        }
    }

    [Serializable]
    public class doc_documento : registro
    {
        public string a_str_documento_codigo, a_str_prefijo, a_str_telefonoEntrega, a_str_direccionEntrega, a_str_asunto, a_str_observaciones, a_str_solicitante;
        public int a_int_documento_numero, a_int_id_subtipoDocumento, a_int_id_tercero_cliente, a_int_id_documento, a_int_id_tercero_proveedor, a_int_id_prioridadDocumento, a_int_id_moneda, a_int_id_estadoTipoDocumento, a_int_id_motivoestado, a_int_id_sucursal;
        public double a_dbl_subtotal, a_dbl_descuento, a_dbl_iva, a_dbl_total, a_dbl_costo, a_dbl_rentabilidad, a_dbl_trm;
        public DateTime a_dat_fecha_fh, a_dat_fechaSugerida_fh, a_dat_fechaCierre_ff, a_dat_fechaLimite_fh;

        public doc_documento(int p_int_id, int p_int_usuario) : base(p_int_id, p_int_usuario) { }

        public int a_int_id_tipodocumento()
        {
            // Each call loads the subtype's row to get its type.
            return new doc_subtipoDocumento(a_int_id_subtipoDocumento, -1).a_int_id_tipoDocumento;
        }

        /// <summary>A document with no number takes the next number of its subtype.</summary>
        public override string f_strInsertar(string p_str_licencia, string p_str_eid, NpgsqlTransaction p_trn)
        {
            if (a_int_documento_numero == 0)
            {
                // Computed inside the caller's transaction before the base insert so the number is
                // one of the inserted columns: no documents of the subtype gives 1, a maximum of 7
                // gives 8.
                a_int_documento_numero = Convert.ToInt32(f_obj_consultarValor(p_trn, "select coalesce(max(documento_numero),0)+1 from doc_documento where id_subtipodocumento=@p0", a_int_id_subtipoDocumento));
            }
            return base.f_strInsertar(p_str_licencia, p_str_eid, p_trn);
        }
    }

    [Serializable]
    public class doc_documento_requisicion : doc_documento
    {
        public string a_str_documento_requisicion;

        public doc_documento_requisicion(int p_int_id, int p_int_usuario) : base(p_int_id, p_int_usuario) { }
    }

    [Serializable]
    public class doc_documento_salida : doc_documento
    {
        public string a_str_documento_salida;
        public int a_int_id_usuario_recibe, a_int_id_tercero_transportador;

        public doc_documento_salida(int p_int_id, int p_int_usuario) : base(p_int_id, p_int_usuario) { }
    }

    [Serializable]
    public class doc_documento_ot : doc_documento
    {
        public int a_int_id_equipo;

        public doc_documento_ot(int p_int_id, int p_int_usuario) : base(p_int_id, p_int_usuario) { }
    }

    [Serializable]
    public class doc_subtipoDocumento : registro
    {
        public string a_str_prefijo;
        public int a_int_id_tipoDocumento;

        public doc_subtipoDocumento(int p_int_id, int p_int_usuario) : base(p_int_id, p_int_usuario) { }
    }

    [Serializable]
    public class equ_equipo : registro
    {
        public int a_int_id_tercero, a_int_id_sucursal;
        public double a_dbl_horometroActual;

        public equ_equipo(int p_int_id, int p_int_usuario) : base(p_int_id, p_int_usuario) { }
    }

    [Serializable]
    public class equ_trazabilidad : registro
    {
        public bool a_bol_esSoporte;
        public DateTime a_dat_fecha_ff;
        public double a_dbl_horometro;
        public int a_int_id_equipo, a_int_id_sucursal, a_int_id_tercero, a_int_id_documento, a_int_id_tipoTrazabilidad;
        public string a_str_trazabilidad;

        /// <summary>
        /// Starts with id 0, so f_strInsertar gives it a new row and id.
        /// </summary>
        public equ_trazabilidad(int p_int_usuario) : base(0, p_int_usuario) { }

        public static DataTable f_dttequ_trazabilidades(string p_str_filtro, string p_str_orden, string p_str_campos, string p_str_consulta)
        {
            return f_dtt_listar("equ_trazabilidad", p_str_filtro, p_str_orden);
        }
    }

    /// <summary>The transitions into a state of a document type.</summary>
    public static class doc_estadoTipoDocumento_subtipoDocumento
    {
        public static DataTable f_dttdoc_estadoTipoDocumento_subtipoDocumentos(string p_str_filtro, string p_str_orden, string p_str_campos, string p_str_consulta)
        {
            return registro.f_dtt_listar("doc_estadotipodocumento_subtipodocumento", p_str_filtro, p_str_orden);
        }

        /// <summary>Runs the procedure named by a transition for the document; nothing when no name is given.</summary>
        public static string f_str_ejecutarSPFinal(string p_str_procedimiento, int p_int_idDocumento, string p_str_eid, int p_int_usuario)
        {
            // The name is pasted into the call; id, eid and user are bound, on a connection
            // outside any caller transaction, and an exception propagates.
            if (p_str_procedimiento != "")
            {
                registro.f_obj_consultarValor(null, "call " + p_str_procedimiento + "(@p0,@p1,@p2)", p_int_idDocumento, p_str_eid, p_int_usuario);
            }
            return "";
        }
    }

    public class doc_documento_contacto
    {
        public doc_documento_contacto(int p_int_usuario) { }

        /// <summary>The document's contacts become exactly the given list.</summary>
        public string f_str_actualizarXdocumento(int[] p_intV_contactos, int p_int_idDocumento, string p_str_eid, string p_str_licencia)
        {
            try
            {
                // Deletes every contact of the document, then inserts one row per id through
                // unnest; an empty array leaves none.
                registro.f_obj_consultarValor(null, "delete from doc_documento_contacto where id_documento=@p0; insert into doc_documento_contacto (id_documento,id_contacto,eid) select @p0, unnest(@p1), @p2", p_int_idDocumento, p_intV_contactos, p_str_eid);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
