/*
 * A URL shared by one or more sites, with the comma-joined site names and a count.
 */
namespace IISListenerService
{
    public class WebUrl
    {

        public string name { get; set; }
        public string url { get; set; }
        public int count { get; set; }
    }
}
