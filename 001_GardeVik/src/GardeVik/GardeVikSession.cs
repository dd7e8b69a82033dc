/*
 * Keeps, for each (appID, checkID) pair taken from a SecurityCheck array, whether the user has
 * selected that check for scanning, fixing and restoring. The constructor builds checkList once.
 * Every later setter and getter finds its entry through the same linear GetCheck lookup, so all of
 * them share that list. Unknown pairs are ignored by setters and read as false by getters. The
 * three counters tally how many entries have each flag set.
 */
using System.Collections;

namespace GardeVik
{
    /// <summary>
    /// Selection state for one check; the three flags start false because bool fields default to
    /// false.
    /// </summary>
    class GardeVikSessionCheck
    {
        public int appID;
        public int secID;
        /// <summary>
        /// Fixed at construction; only SetAllScanStatus reads it, to decide which entries a bulk
        /// change may touch.
        /// </summary>
        public bool appDetected;

        public bool scanChecked;
        public bool fixChecked;
        public bool restoreChecked;

        //-----------------------------------------------------------------------

        public GardeVikSessionCheck(int aID, int cID, bool aD)
        {
            appID = aID;
            secID = cID;
            appDetected = aD;
        }
    }
    //===========================================================================
    class GardeVikSession
    {
        /// <summary>
        /// Holds GardeVikSessionCheck items; each appID/secID pair appears at most once.
        /// </summary>
        public ArrayList checkList;

        //-----------------------------------------------------------------------

        public GardeVikSession(SecurityCheck[] cList)
        {
            // Duplicate pairs keep the first SecurityCheck seen, including its appDetected value;
            // later ones are dropped. Because GetCheck scans the growing list, construction time
            // grows with the square of the input length.
            checkList = new ArrayList();
            foreach (SecurityCheck sc in cList)
            {
                if (GetCheck(sc.appID, sc.checkID) == null)
                    checkList.Add(new GardeVikSessionCheck(sc.appID, sc.checkID, sc.appDetected));
            }
        }
        //-----------------------------------------------------------------------

        public void SetAllScanStatus(bool bStatus)
        {
            // Changes all three flags together, and only on entries whose app was detected;
            // undetected entries keep whatever flags were set on them one by one.
            foreach (GardeVikSessionCheck ahsc in checkList)
            {
                if (ahsc.appDetected)
                {
                    ahsc.scanChecked = bStatus;
                    ahsc.restoreChecked = bStatus;
                    ahsc.fixChecked = bStatus;
                }
            }
        }
        //-----------------------------------------------------------------------

        public void SetScanStatus(int aID, int cID, bool bStatus)
        {
            // A pair absent from checkList makes this a silent no-op, as in the other setters.
            GardeVikSessionCheck ahsc = GetCheck(aID, cID);
            if (ahsc != null) ahsc.scanChecked = bStatus;
        }
        //-----------------------------------------------------------------------

        public bool GetScanStatus(int aID, int cID)
        {
            GardeVikSessionCheck ahsc = GetCheck(aID, cID);
            // Returns false for an unknown pair, so a missing check cannot be told apart from an
            // unselected one.
            return ahsc != null ? ahsc.scanChecked : false;
        }
        //-----------------------------------------------------------------------

        public void SetFixStatus(int aID, int cID, bool bStatus)
        {
            GardeVikSessionCheck ahsc = GetCheck(aID, cID);
            if (ahsc != null) ahsc.fixChecked = bStatus;
        }
        //-----------------------------------------------------------------------

        public bool GetFixStatus(int aID, int cID)
        {
            GardeVikSessionCheck ahsc = GetCheck(aID, cID);
            return ahsc != null ? ahsc.fixChecked : false;
        }
        //-----------------------------------------------------------------------

        public void SetRestoreStatus(int aID, int cID, bool bStatus)
        {
            GardeVikSessionCheck ahsc = GetCheck(aID, cID);
            if (ahsc != null) ahsc.restoreChecked = bStatus;
        }
        //-----------------------------------------------------------------------

        public bool GetRestoreStatus(int aID, int cID)
        {
            GardeVikSessionCheck ahsc = GetCheck(aID, cID);
            return ahsc != null ? ahsc.restoreChecked : false;
        }
        //-----------------------------------------------------------------------

        private GardeVikSessionCheck GetCheck(int aID, int cID)
        {
            // Returns the first match; the constructor's duplicate check means there is at most
            // one.
            foreach (GardeVikSessionCheck ahsc in checkList)
                if (ahsc.appID == aID && ahsc.secID == cID)
                    return ahsc;

            return null;
        }
        //-----------------------------------------------------------------------
        public int GetAllSelectedChecks()
        {
            // Counts every entry, detected or not, so flags set individually on undetected apps
            // are included.
            int res = 0;
            foreach (GardeVikSessionCheck ahsc in checkList)
                if (ahsc.scanChecked)
                    res++;

            return res;
        }
        //-----------------------------------------------------------------------

        public int GetAllSelectedFixChecks()
        {
            int res = 0;
            // Same tally as GetAllSelectedChecks, over fixChecked.
            foreach (GardeVikSessionCheck ahsc in checkList)
                if (ahsc.fixChecked)
                    res++;

            return res;
        }
        //-----------------------------------------------------------------------

        public int GetAllSelectedResChecks()
        {
            int res = 0;
            // Same tally, over restoreChecked.
            foreach (GardeVikSessionCheck ahsc in checkList)
                if (ahsc.restoreChecked)
                    res++;

            return res;
        }
    }
}
