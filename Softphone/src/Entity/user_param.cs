/*
 * Named user setting stored as a name and a string value.
 */
namespace softphone.Entity
{
    public class user_param
    {
        public string name { get; set; }

        public string data { get; set; }

        public user_param() {}
    }
}
