// Plain stand-in for the maker's web service client (AbApi). There is no server: Call sends nothing
// and hands the response execution an answer without messages.
using AbApi.Models;
using AbLog;
using System.Collections.Generic;

namespace AbApi {
    public class AbApiCall {
        public AbApiRequestSettings Settings { get; set; }
        public AbApiResponseExecution ResponseExecution { get; set; }

        /// <summary>
        /// The logger and the choice of server have nothing to do in the stand-in.
        /// </summary>
        public AbApiCall(Logger logger, bool useTestServer) {
        }

        public void Call() {
            if (ResponseExecution != null) {
                ResponseExecution.Execute(new List<string>());
            }
        }
    }
}
