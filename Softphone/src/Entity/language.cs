/*
 * Named text entry holding one French and one English string.
 */
namespace softphone.Entity
{
    public class language
    {
        public string name { get; set; }

        public string fr { get; set; }

        public string en { get; set; }

        public language() {}
    }
}
