// Plain stand-in for the maker's web service client (AbApi): hands each message of an answer to the handlers.
using System;
using System.Collections.Generic;

namespace AbApi {
    public class AbApiResponseExecution {
        private readonly List<Action<string>> handlers;

        public AbApiResponseExecution(List<Action<string>> handlers) {
            this.handlers = handlers;
        }

        public void Execute(List<string> messages) {
            foreach (string message in messages) {
                foreach (Action<string> handler in handlers) {
                    handler(message);
                }
            }
        }
    }
}
