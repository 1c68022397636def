/*
 * Carries one report's data as public fields and renders the whole object as JSON text whenever it
 * is converted to a string.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace NPSReport
{
    [Obfuscation(Exclude = true)]
    public class param
    {
        public User user;
        public string act;
        public string action;
        public string category;
        public string label;
        public int value;
        public bool addition;

        public override string ToString()
        {
            // Newtonsoft serializes public fields by default, so all seven fields appear in the
            // output.
            return JsonConvert.SerializeObject(this);
        }
    }
}
