/*
 * Named entry whose style content is held as a string.
 */
namespace softphone.Entity
{
    public class style
    {
        public string name { get; set; }

        public string data { get; set; }

        public style() {}
    }
}
