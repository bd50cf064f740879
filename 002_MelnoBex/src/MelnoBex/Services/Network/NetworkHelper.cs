using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Network
{
    public class NetworkHelper : INetworkHelper
    {
        /// <summary>
        /// Returns 0 if the download fails for any reason, so 0 means either no network or an
        /// error.
        /// </summary>
        public async Task<float> ValidarRed()
        {
            DateTime inicio = DateTime.Now;    //get the current time so that we can perform time difference calculations
            byte[] data;        //variable to hold the downloaded data
            float NetworkSpeed = 0;     //variable to calculate network speed

            try
            {
                using System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();

                data = await httpClient.GetByteArrayAsync(Environment.GetEnvironmentVariable("MELNOBEX_SPEEDTEST_URL") ?? "https://www.google.com/");
                DateTime fin = DateTime.Now;        //get the time when the download of content complete

                // Example: 51200 bytes in 2 s gives 50 / 2 = 25.00 KB/s; the byte count is divided
                // as an integer first.
                NetworkSpeed = (float)Math.Round(((data.Length / 1024) / (fin - inicio).TotalSeconds), 2);        //network speed in kb/sec                                                  
            }
            catch (Exception)
            {
            }
            return NetworkSpeed;
        }

        public bool ValidarEstadoConexion()
        {
           if(Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //metodo para el guardado del evento en local
        private static string DEFAULTPATH = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public async Task GuardarEventosLocalesJson(string idTipoEvento, string json)
        {
            // The id prefix before '_' is what EnviarPeticionJson parses to pick the endpoint; two
            // saves with the same id in one millisecond share a name and the later overwrites.
            string filename = idTipoEvento + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") +".json";
            string rutaArchivo = System.IO.Path.Combine(DEFAULTPATH, filename);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(rutaArchivo);
            try
            {
                await sw.WriteAsync(json);
            }
            finally
            {
                sw.Dispose();
            }
        }

    }
}
