/*
 * Collection of Setting objects keyed by Code, sent as a payload. Add keeps one entry per code,
 * with a later setting replacing an earlier one, and ignores null settings and code -1. ToBytes
 * concatenates each setting's encoding in the dictionary's enumeration order, through a 256-byte
 * scratch buffer. Get returns null for a missing code, which BmsDataOutputHandler checks before
 * reading capacities.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrariZa.Ptcl
{
    public class Settings : Payload
    {
        private IDictionary<int, Setting> settings = new Dictionary<int, Setting>();

        #region Methods of Settings
        /// <summary>
        /// Returns a new list, so changing it does not change this collection.
        /// </summary>
        public List<Setting> ToList() {
            return settings.Values.ToList<Setting>();
        }
        #endregion

        #region Implementation of IPayload
        public byte[] ToBytes(int ptclVer, int softVer)
        {
            byte[] temp = new byte[256];
            int idx = 0;
            foreach (int key in settings.Keys) {
                Setting st = settings[key];
                if (st != null) {
                    byte [] bs = st.ToBytes(ptclVer, softVer);
                    for (int i = 0; i < bs.Length; i++) {
                        temp[idx] = bs[i];
                        idx++;
                    }
                }
            }
            byte[] ret = new byte[idx];
            Array.Copy(temp, 0, ret, 0, idx);
            return ret;
        }
        #endregion

        public void Add(Setting setting) { 
            if (setting != null && setting.Code != -1) {
                if (!settings.ContainsKey(setting.Code))
                {
                    settings.Add(setting.Code, setting);
                }
                else {
                    settings[setting.Code] = setting;
                }
            }
        }

        /// <summary>
        /// Merges another collection; codes already present take the incoming values.
        /// </summary>
        public void Add(Settings sets) {
            if (sets != null) {
                List<Setting> set = sets.ToList();
                foreach (Setting s in set) {
                    Add(s);
                }
            }
        }

        public Setting Get(int code) {
            if (settings.ContainsKey(code)) {
                return settings[code];
            }
            return null;
        }
    }
}
