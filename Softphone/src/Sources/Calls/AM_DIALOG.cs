/*
 * Holds one call dialog's identifiers, remote address, status code and media flags as public
 * fields, and renders them as a one-line status text whose arrow prefix and ending depend on the
 * numeric state.
 */
namespace Softphone.Sources.Calls
{
    public class AM_DIALOG
    {
        public int cid;
        public int tid;
        public int did;
        public string remote_address;
        public int state;
        public int cid_code;
        public string cid_status;
        public int audio_sendrecv;
        public int muted;
        public int video_sendrecv = -1;
        public int refer_cid = -1;
        public int refer_did = -1;

        public override string ToString()
        {
            // Any state of 4 or more keeps this default text, while negative states fall into the
            // first branch.
            string out_phrase = "no dialog pending...";
            if (state < 1) out_phrase = "---> " + this.remote_address + " // " + this.cid_code + " " + this.cid_status;
            else if (state < 2) out_phrase = "<---> " + this.remote_address + " // " + this.cid_code + " " + this.cid_status;
            else if (state < 3) out_phrase = "<--> " + this.remote_address + " //  Call established";
            else if (state < 4) out_phrase = "---- " + this.remote_address + " //  Call terminated";
            return out_phrase;
        }
    }
}
