// Stand-in for the Omniata analytics SDK (OmniataSDK): prints each tracked event with its fields, sends nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OmniataSDK
{
    public class Omniata : MonoBehaviour
    {
        public enum LogLevel { Verbose, Debug, Info, Warn, Error }

        private static Omniata s_instance;

        /// <summary>The object whose Awake ran last, or a new one made on first use.</summary>
        public static Omniata Instance
        {
            get
            {
                if (s_instance == null) s_instance = new GameObject("Omniata").AddComponent<Omniata>();
                return s_instance;
            }
        }

        private void Awake()
        {
            s_instance = this;
        }

        public void appDidLaunch(string apiKey, string userId, string org, LogLevel logLevel)
        {
            Debug.Log("Omniata appDidLaunch: apiKey=" + apiKey + ", userId=" + userId + ", org=" + org + ", logLevel=" + logLevel);
        }

        public void TrackOm(string type, Dictionary<string, string> fields)
        {
            Debug.Log("Omniata TrackOm " + type + ": " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)));
        }

        public void TrackOmRevenue(double total, string currencyCode)
        {
            Debug.Log("Omniata TrackOmRevenue: " + total + " " + currencyCode);
        }
    }
}
