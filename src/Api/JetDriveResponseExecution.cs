using AbApi;
using System;
using System.Collections.Generic;

namespace JetDrive.Api {
    /// <summary>
    /// Hands the service's answers to the program's handlers.
    /// </summary>
    public class JetDriveResponseExecution : AbApiResponseExecution {
        public JetDriveResponseExecution(List<Action<string>> handlers) : base(handlers) {
        }
    }
}
