/*
 * Business rules over the data layer: finding a document type's states, checking whether a flow
 * allows making a subtype from a source, saving a state change, writing an object to disk,
 * splitting id lists and recording equipment movements. Every query goes through
 * registro.f_obj_consultarValor or a registro save; only f_str_cambiarEstadoDocumento passes a
 * caller's transaction on.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using capadatos.samm_datos;
using Npgsql;

namespace samm_logica
{
    /// <summary>
    /// No named values; subtype ids are cast into it and back to int for the query.
    /// </summary>
    public enum enu_subTipoDocumento { }

    /// <summary>What the flow check gives: errores and errorReplicando are the one refusal.</summary>
    public enum enu_replicarItems { sinReplicar, replicar, errores, errorReplicando = errores }

    public enum enu_tipoDocumento { tp2ordenTrabajo = 2 }

    public enum enu_tipoTrazabilidad { t4generacionDocumento = 4 }

    public class Documento
    {
        public static int f_int_estadoInicial(enu_subTipoDocumento p_enu_subtipo, string p_str_eid)
        {
            // The state flagged inicial of the subtype's document type for the company; with no
            // such state Convert.ToInt32(null) gives 0.
            return Convert.ToInt32(registro.f_obj_consultarValor(null, "select e.id from doc_estadotipodocumento e join doc_subtipodocumento s on s.id_tipodocumento=e.id_tipodocumento where s.id=@p0 and e.inicial and e.eid=@p1", (int)p_enu_subtipo, p_str_eid));
        }

        public static int f_int_estadoDocumento(string p_str_codigo, int p_int_idTipoDocumento, string p_str_eid)
        {
            // No match gives 0.
            return Convert.ToInt32(registro.f_obj_consultarValor(null, "select id from doc_estadotipodocumento where codigo=@p0 and id_tipodocumento=@p1 and eid=@p2", p_str_codigo, p_int_idTipoDocumento, p_str_eid));
        }

        /// <summary>
        /// Whether a document of the destination subtypes may be made from a source in that subtype
        /// and state, and whether the source's items are replicated. No source needs no flow.
        /// </summary>
        public static enu_replicarItems f_int_validaReplicarItemsEnFlujoDocumento(int p_int_idSubtipoOrigen, int p_int_idEstadoOrigen, string p_str_subtiposDestino, string p_str_eid)
        {
            if (p_int_idSubtipoOrigen == 0)
            {
                return enu_replicarItems.sinReplicar;
            }
            // The comma-separated destination ids become an int array for any(), so "15,16"
            // matches a flow to either subtype.
            object l_obj_replicar = registro.f_obj_consultarValor(null, "select replicaritems from doc_flujodocumento where id_subtipodocumento_origen=@p0 and id_estadotipodocumento_origen=@p1 and id_subtipodocumento_destino=any(@p2) and eid=@p3", p_int_idSubtipoOrigen, p_int_idEstadoOrigen, Miscelanea.f_intV_crearLista(p_str_subtiposDestino), p_str_eid);
            // No flow row means the creation is refused.
            if (l_obj_replicar == null)
            {
                return enu_replicarItems.errores;
            }
            return (bool)l_obj_replicar ? enu_replicarItems.replicar : enu_replicarItems.sinReplicar;
        }

        public static bool f_bol_documentoConAtributosObligatorios(int p_int_idSubtipo, string p_str_eid)
        {
            // True only when the subtype exists for the company with its flag set.
            return registro.f_obj_consultarValor(null, "select 1 from doc_subtipodocumento where id=@p0 and eid=@p1 and atributosobligatorios", p_int_idSubtipo, p_str_eid) != null;
        }

        /// <summary>Moves the document to the state and saves it.</summary>
        public string f_str_cambiarEstadoDocumento(ref doc_documento p_doc_documento, int p_int_idEstado, string p_str_eid, string p_str_licencia, int p_int_usuario, string p_str_eidEstado, string p_str_eidMotivo, string p_str_observacion, DateTime p_dat_fecha, bool p_bol_guardar, object p_obj_motivo, object p_obj_items, NpgsqlTransaction p_trn)
        {
            // Only the state changes before the whole document is rewritten in the given
            // transaction; the result is f_strActualizar's message, empty on success.
            p_doc_documento.a_int_id_estadoTipoDocumento = p_int_idEstado;
            return p_doc_documento.f_strActualizar(p_trn);
        }
    }

    public class Serializador
    {
        /// <summary>Writes the object to carpeta/nombre so that a later step can read it back.</summary>
        public string f_str_serializar(string p_str_carpeta, string p_str_nombre, object p_obj)
        {
            try
            {
                Directory.CreateDirectory(p_str_carpeta);
                // File.Create replaces any earlier file of that name, and CreateDirectory makes
                // missing folders.
                using (FileStream l_fls = File.Create(Path.Combine(p_str_carpeta, p_str_nombre)))
                {
                    // Every class in the object's graph must be marked Serializable, as the
                    // registro classes are; failures come back as the message.
                    new BinaryFormatter().Serialize(l_fls, p_obj);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }

    public static class Miscelanea
    {
        /// <summary>"3,5" gives {3, 5}.</summary>
        public static int[] f_intV_crearLista(string p_str_lista)
        {
            // Each piece goes through int.Parse, so an empty string or a non-number throws
            // FormatException.
            return Array.ConvertAll(p_str_lista.Split(','), int.Parse);
        }
    }

    public static class Equipo
    {
        /// <summary>Records the movement of the equipment.</summary>
        public static string f_str_regMovimiento(equ_trazabilidad p_equ_trazabilidad, equ_equipo p_equ_equipo, string p_str_licencia, string p_str_eid)
        {
            // Inserted without a transaction, on its own connection.
            return p_equ_trazabilidad.f_strInsertar(p_str_licencia, p_str_eid, null);
        }
    }
}
