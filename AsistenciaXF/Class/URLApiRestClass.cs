/*
 * Returns the url of the first stored TabURLApiRest row, or an empty string when the select yields
 * null or no rows. Exceptions from the select are not caught here and reach the awaiting caller.
 */
using AsistenciaXF.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AsistenciaXF.Class
{
    class URLApiRestClass
    {
        public async Task<string> GetURLApiRest()
        {
            return await Task.Run(async () =>
            {
                string url = "";
                DatabaseOperations db = new DatabaseOperations();
                List<TabURLApiRest> c = new List<TabURLApiRest>();
                c = await db.URLApiRestSelect();
                if (c != null && c.Count > 0)
                {
                    url = c[0].url;
                }
                return url;
            });
        }
    }
}
