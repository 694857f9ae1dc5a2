/*
 * Base type for every server answer. Deserialisation fills Message, Detail and Body, and
 * ExecuteTaskAsync stores the raw response text alongside them.
 */
namespace VelnoRa.Common.Account
{
    public class RegisterAPIResponse
    {
        public string Message { get; set; }
        public string Detail { get; set; }
        public string Body { get; set; }

        private string fullContent;

        public string GetFullContent() => fullContent;
        public void SetFullContent(string content) => this.fullContent = content;

        /// <summary>
        /// Detail wins over Body, and Body wins over Message. If Detail and Message are both set,
        /// Detail becomes the error.
        /// </summary>
        public bool TryGetError(out string error)
        {
            if (this.Detail != null)
            {
                error = this.Detail;
                return true;
            }

            if (this.Body != null)
            {
                error = this.Body;
                return true;
            }

            if (this.Message != null)
            {
                error = this.Message;
                return true;
            }

            error = null;
            return false;
        }
    }
}
