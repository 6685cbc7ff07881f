/*
 * Maps a provider name to a data provider; only names beginning with "COM" are handled, and any
 * other name throws.
 */
using System;

namespace GalnoNex.Infrastructure.Interface.DataProviders
{
    public class DataProviderUtility
    {

        public static IDataProvider CreateProvider(string name)
        {
            if (name.StartsWith("COM"))
            {                
                // Every "COM" is removed and the rest parsed as the port, so "COM3" gives 3; a
                // bare "COM" or non-numeric rest throws.
                int port = Convert.ToInt32(name.Replace("COM", ""));
                return new SerialDataProviderTS(port);
            }
            else
                throw new Exception("Unable to create data provider.  Unknown type " + name + ".");



        }
    }
}
