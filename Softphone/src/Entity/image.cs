/*
 * Named entry whose image content is held as a string.
 */
namespace softphone.Entity
{
    public class image
    {
        public string name { get; set; }

        public string data { get; set; }

        public image() {}
    }
}
