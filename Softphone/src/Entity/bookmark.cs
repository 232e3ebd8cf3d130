/*
 * A saved contact row: an id plus first name, last name, mobile and phone number.
 */
namespace softphone.Entity
{
    public class bookmark
    {
        public long id { get; set; }

        public string firstname { get; set; }

        public string lastname { get; set; }

        public string mobile { get; set; }

        public string phone { get; set; }

        public bookmark()
        {
        }

        /// <summary>
        /// Fills the four text fields and leaves id at its default of zero.
        /// </summary>
        public bookmark(string first, string last, string mob, string pho)
        {
            this.firstname = first;
            this.lastname = last;
            this.mobile = mob;
            this.phone = pho;
        }
    }
}
