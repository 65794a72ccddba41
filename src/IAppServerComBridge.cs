using System;
using System.Runtime.InteropServices;

namespace Kactus.ComBridge
{
    /// <summary>
    /// This is the COM interface for the methods added on top of the data-provider calls. The Guid
    /// identifies it to registered clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("425C90CE-E3E3-4652-AF72-92061474BAF7")]
    public interface IAppServerComBridge
    {
        /// <summary>
        /// Must be called first to open the channel. The two values are kept and reused on every
        /// reconnect.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Metodo para login
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Metodo generico para ejecutar metodos en el lado del servidor
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Metodo para obtener la fecha del servidor
        /// </summary>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Metodo que actualiza las salidas
        /// </summary>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Metodo que busca los programas existentes con su ruta
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Metodo para generar la requisición
        /// </summary>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Metodo para declarar la empresa del usuario 
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Metodo para Ejeuctar comandos SQL dentro del servidor
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
