// Stand-in for the platform's token service. Tokens are answered from tokens.json beside the
// program: { "<access_token>": { "account_id": "...", "permissions": ["010101", ...] } }.
// No file, or an unknown token, grants nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RENVILIN.eProgram.Settings
{
    public static class Permission
    {
        static JObject Token(string access_token)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tokens.json");
            if (string.IsNullOrEmpty(access_token) || !File.Exists(file)) return null;
            return JObject.Parse(File.ReadAllText(file))[access_token] as JObject;
        }

        static bool Granted(JObject token, string code)
        {
            return token?["permissions"] is JArray codes && codes.Any(x => (string)x == code);
        }

        public static Task<bool> VerifyPermissionAsync(string access_token, string code)
        {
            return Task.FromResult(Granted(Token(access_token), code));
        }

        public static Task<string> GetAccountIdAsync(string access_token)
        {
            return Task.FromResult((string)Token(access_token)?["account_id"]);
        }

        public static Task<Dictionary<string, bool>> BatchVerifyUserPermission(string access_token, string[] codes)
        {
            JObject token = Token(access_token);
            return Task.FromResult(codes.ToDictionary(code => code, code => Granted(token, code)));
        }
    }
}
