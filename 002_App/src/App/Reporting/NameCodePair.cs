/*
 * Mutable pairing of a name with a code string, both read and written through get/set methods.
 */
namespace App.Reporting
{
    public sealed class NameCodePair
    {
        private string _name;
        private string _code;

        public string GetName() => _name;

        public void SetName(string value) => _name = value;

        public string GetCode() => _code;

        public void SetCode(string value) => _code = value;
    }
}
