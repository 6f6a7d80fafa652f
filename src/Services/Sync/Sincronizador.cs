/*
 * Downloads server data into the local tables and uploads pending collections, coordinating with
 * SqliteService through two static flags. SubirDatos reads every Cobranza row, sends them as one
 * JSON batch built by Upload, and on success moves each row into CobranzaHistorial. Subiendo marks
 * an upload in progress, and SubidaBloqueada is raised by SqliteService.EliminarCobranza during
 * its transaction, so a deletion and an upload refuse to overlap.
 */
using RalraVan.Cobranzas.Model;
using RalraVan.Cobranzas.Services.Sqlite;
using static RalraVan.Cobranzas.Services.Sync.ServerConecction;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalraVan.Cobranzas.Services.Sync
{
    public class Sincronizador
    {
        public static async Task<int> ActualizarDatos()
        {
            // The three downloads run one after another, and the result is the sum of the counts
            // each returns.
            int clientesInsertados = (await Download.ActualizarClientes());
            int rutasInsertadas = await Download.ActualizarRutasClientes();
            int resultado = clientesInsertados + rutasInsertadas;
            resultado += await Download.ActualizarCuentasCorrientes();
            return resultado;
        }

        public static bool Subiendo = false;
        public static bool SubidaBloqueada = false;

        private static object collisionLock = new object();//Instanci unica por proceso
        public static async Task<int> SubirDatos()
        {
            int resultado = 0;
            if (Subiendo)
            {
                throw new OperationCanceledException("El proceso de subida de información se encuentra en ejecución actualmente. Intente más tarde.");
            }

            if (SubidaBloqueada)
            {
                throw new OperationCanceledException("El proceso de subida de información se encuentra actualmente bloqueado. Intente más tarde.");
            }

            Subiendo = true;
            try
            {
                List<Cobranza> cobranzasSubir = SqliteService.DataService.GetCobranzas();
                // With an empty table the server is not contacted and 0 is returned.
                if (cobranzasSubir.Count > 0)
                {
                    // Only the in-memory objects get this stamp; it is stored when
                    // PasarCobranzaAHistorial copies FechaEnvioWeb into the history row.
                    foreach (var x in cobranzasSubir)//aseguramos que todas las cobranzas que se están subiendo tengan definida la fecha de envío esperada
                    {
                        x.FechaEnvioWeb = DateTime.Now;
                    }
                    RespuestaServidor UpRsp = await ServerAccess.EnviarCobranzasAsync(Upload.ObtenerJsonSubida(cobranzasSubir));
                    // On failure no row is moved, so the same rows are sent again next time.
                    if (UpRsp.EsEstadoExitoso)
                    {
                        foreach (var x in cobranzasSubir)
                        {
                            SqliteService.DataService.PasarCobranzaAHistorial(x);
                            resultado+=1;
                        }
                    }
                    else
                    {
                        throw new Exception(UpRsp.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs even when sending throws, so a failed upload does not leave the flag set.
                Subiendo = false;
            }
            return resultado;
        }
    }
}
