// A plain stand-in for the browser engine (renderer) under Mono: the record of one script call,
// which the stand-in does not run.
namespace Mono.WebKit
{
    /// <summary>
    /// One InvokeScript call. For InvokeScript("fadeIn", new object[] { 0 }) Mono passes the
    /// script "eval ('fadeIn(0)');", recorded as Name "fadeIn" and Arguments "0"; a string
    /// argument keeps the double quotes Mono puts around it.
    /// </summary>
    public sealed class ScriptCall
    {
        private const string Prefix = "eval ('";
        private const string Suffix = "');";

        internal ScriptCall(string script)
        {
            Script = script;
            string call = script ?? "";
            if (call.StartsWith(Prefix) && call.EndsWith(Suffix))
            {
                call = call.Substring(Prefix.Length, call.Length - Prefix.Length - Suffix.Length);
            }
            int open = call.IndexOf('(');
            int close = call.LastIndexOf(')');
            if (open >= 0 && close > open)
            {
                Name = call.Substring(0, open).Trim();
                Arguments = call.Substring(open + 1, close - open - 1);
            }
            else
            {
                Name = call.Trim();
                Arguments = "";
            }
        }

        /// <summary>The function name, e.g. "setAddresses".</summary>
        public string Name { get; private set; }

        /// <summary>The text between the parentheses, e.g. "0" or "\"[...]\"".</summary>
        public string Arguments { get; private set; }

        /// <summary>The script exactly as Mono's HtmlDocument passed it.</summary>
        public string Script { get; private set; }

        public override string ToString()
        {
            return Name + "(" + Arguments + ")";
        }
    }
}
