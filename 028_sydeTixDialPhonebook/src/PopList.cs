using System;
using System.Collections.Generic;
using System.IO;

namespace sydeTix.DialPhonebook
{
    public class PopList : List<Pop>
    {
        #region [ OPERATION ]
        private readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog("", true);
        /// <summary>
        /// Returns -1 when the file is missing and 0 otherwise. With doClear false, entries are
        /// appended to those already held.
        /// </summary>
        public int Load(bool doClear, string popFile, bool delta, bool isiPassPop)
        {
            if (doClear)
            {
                this.Clear();
            }
            if (!File.Exists(popFile))
            {
                _log.Error("Pop file '{0}' does not exist", popFile);
                return -1;
            }
            // Only lines with exactly POP_TOKENS comma fields and a dial access bit are kept.
            // Old-format lines are always skipped here.
            string[] entries = File.ReadAllLines(popFile);
            foreach (string strEntry in entries)
            {
                //only accept dial entries.  We discard access points with no dial consideration
                if (!Util.IsCommentLine(strEntry) && Util.GetTokenCount(strEntry, ',') == DialerDef.POP_TOKENS && IsDialEntry(strEntry))
                {
                    Pop pop = new Pop(strEntry, isiPassPop);
                    this.Add(pop);
                }
            }

            _log.Info("Pop count {0}", Count);
            return 0;
        }

        public Pop Find(string popID)
        {
            Pop pop = base.Find(POP =>
            {
                return POP.PopID == popID;
            });
            return pop;
        }
        #endregion

        /// <summary>
        /// The caller has already checked for 35 fields, so index 28 exists. A value that is not
        /// hex makes Convert throw, which fails the whole load.
        /// </summary>
        private bool IsDialEntry(string strPopEntry)
       {
           bool bIsDial = false;

           // Turn the pop entry line into a String[] to get the hex 
           string[] tokens = strPopEntry.Split(new char[] { ',' });

           int iMedia = 0;
           // Format is "0x"+"Hex Bitmap media"
           string media = tokens[28].ToString();
           if (media.Length > 0)
           {
               // Convert accepts an optional "0x" prefix in base 16. For example, "0x104" gives
               // 260, which is the modem bit plus PHS21.
               iMedia = Convert.ToInt32(media, 16);
           }

           // Conver the bit map into an integer
           int iDial = (iMedia & (DialerDef.MEDIA_ACCTYPE_ISDN | 
                                 DialerDef.MEDIA_ACCTYPE_MODEM | 
                                 DialerDef.MEDIA_ACCTYPE_PHS));

           // if the value of dial is greater than 0 then this entry has dial consideration
           if (iDial > 0)
               bIsDial = true;

           return bIsDial;
       }
    }
}
