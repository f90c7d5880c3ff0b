using TelraDex.Db;
using Microsoft.Extensions.Logging;
using System;

namespace TelraDex.Service {
    public abstract class BaseService {
        protected readonly ILogger Log;
        protected readonly TelraDexContext db;
        protected BaseService(TelraDexContext db, Type logFor, ILoggerProvider logProvider) {
            this.db = db;
            Log = logProvider.CreateLogger(logFor.Name);
        }
    }
}
