/*
 * Holds path strings and strSID as public fields, all starting empty. The constructor sets
 * nothing, so other code must fill each field before the app classes build file paths from them.
 */
using System.Management;

using Microsoft.Win32;

namespace GardeVik
{
    public class GardeVikUserEnv
    {
        // Enviroment variables ------------------------------------------------------------------

        // USERPROFILE
        public string strAppData = "";
        public string strUserProfile = "";

        //windir
        public string strWinDir = "";

        // ProgramFiles
        public string strProgramFiles = "";

        // CommonProgramFiles
        public string strCommonProgramFiles = "";
        public string strSID = "";

        public GardeVikUserEnv()
        {

        }
    }
}
