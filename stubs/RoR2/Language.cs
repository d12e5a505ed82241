// Stand-in for Risk of Rain 2's Language: the game's lookup of text by token. It answers with the
// game's own text for a token, else the token itself. Only English exists here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RoR2
{
    public class Language
    {
        public static Language currentLanguage;

        public string name;

        // The game's own strings; a test may add to it as the game's files would.
        public Dictionary<string, string> stringsByToken = new Dictionary<string, string>
        {
            ["COMMANDO_BODY_NAME"] = "Commando",
            ["COMMANDO_BODY_SUBTITLE"] = "Soldier of Fortune",
            ["COMMANDO_DESCRIPTION"] = "A soldier with two pistols, a slide and a grenade.",
            ["LEMURIAN_BODY_NAME"] = "Lemurian",
        };

        public Language(string name)
        {
            this.name = name;
        }

        // Patched by plug-ins (Harmony), so it must not be inlined.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLocalizedStringByToken(string token)
        {
            if (token != null && stringsByToken.TryGetValue(token, out var s)) return s;
            return token;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TokenIsRegistered(string token) => token != null && stringsByToken.ContainsKey(token);

        public static string GetString(string token) =>
            currentLanguage != null ? currentLanguage.GetLocalizedStringByToken(token) : token;
    }
}
