/*
 * Turns an app key and secret into a Base64 token built from the ASCII bytes of "key:secret", and
 * stores both in the shared settings object returned by KinveySettings.Get(). Each nested class
 * holds one environment's key pair as locals and repeats the same steps, and Current forwards to
 * one of them. Every Init overwrites the same two settings, so whichever Init runs last decides
 * the credentials used afterwards.
 */
using Kinvey.Core;
using System;

namespace Caldalor.Core
{
    public static class Caldalor
    {
        // for finding alternative representations of strings
        public static byte[] StringToAscii(string s)
        {
            // The output has one byte per UTF-16 char, so a surrogate pair becomes two bytes, and
            // a null s throws on s.Length.
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                // Chars above 0x7F become '?', so "é" yields the single byte 0x3F rather than a
                // multi-byte sequence.
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }

        public static string Init(string appKey, string appSecret)
        {
            // With appKey "k" and appSecret "s" the text is "k:s", the bytes are 6B 3A 73, and the
            // token is "azpz". A null argument formats as empty text.
            var authToken = Convert.ToBase64String(StringToAscii(String.Format("{0}:{1}", appKey, appSecret)));
            
            // Both values go to the one shared settings instance, replacing whatever an earlier
            // Init stored there.
            KinveySettings.Get().AppKey = appKey;
            KinveySettings.Get().AppAuthToken = authToken;

            return authToken;
        }

        public static class Development
        {
            public static string Init()
            {
                // These values are fixed at compile time, so changing an environment's credentials
                // means rebuilding.
                String appKey = "YOUR_DEVELOPMENT_APP_KEY";
                String appSecret = "YOUR_DEVELOPMENT_APP_SECRET";
                // This is the same encoding as Caldalor.Init, repeated per environment, so a
                // change to the token format has to be made in every copy.
                var authToken = Convert.ToBase64String(Caldalor.StringToAscii(String.Format("{0}:{1}", appKey, appSecret)));
                KinveySettings.Get().AppKey = appKey;
                KinveySettings.Get().AppAuthToken = authToken;

                return authToken;
            }
        }

        public static class Beta2
        {
            public static string Init()
            {
                String appKey = "YOUR_BETA2_APP_KEY";
                String appSecret = "YOUR_BETA2_APP_SECRET";
                var authToken = Convert.ToBase64String(Caldalor.StringToAscii(String.Format("{0}:{1}", appKey, appSecret)));
                KinveySettings.Get().AppKey = appKey;
                KinveySettings.Get().AppAuthToken = authToken;

                return authToken;
            }
        }

        public static class Cal
        {
            public static string Init()
            {
                String appKey = "YOUR_CAL_APP_KEY";
                String appSecret = "YOUR_CAL_APP_SECRET";
                var authToken = Convert.ToBase64String(Caldalor.StringToAscii(String.Format("{0}:{1}", appKey, appSecret)));
                KinveySettings.Get().AppKey = appKey;
                KinveySettings.Get().AppAuthToken = authToken;

                return authToken;
            }
        }

        public static class Production
        {
            public static string Init()
            {
                String appKey = "YOUR_PRODUCTION_APP_KEY";
                String appSecret = "YOUR_PRODUCTION_APP_SECRET";
                var authToken = Convert.ToBase64String(Caldalor.StringToAscii(String.Format("{0}:{1}", appKey, appSecret)));
                KinveySettings.Get().AppKey = appKey;
                KinveySettings.Get().AppAuthToken = authToken;

                return authToken;
            }
        }

        public static class Jalmera
        {
            public static string Init()
            {
                String appKey = "YOUR_PERSONAL_APP_KEY";
                String appSecret = "YOUR_PERSONAL_APP_SECRET";
                var authToken = Convert.ToBase64String(Caldalor.StringToAscii(String.Format("{0}:{1}", appKey, appSecret)));
                KinveySettings.Get().AppKey = appKey;
                KinveySettings.Get().AppAuthToken = authToken;

                return authToken;
            }
        }

        public static class Current
        {
            public static string Init()
            {
                // Current.Init has no keys of its own. It applies whatever Production.Init sets
                // and returns that token.
                return Caldalor.Production.Init();
            }
        }
    }
}
