/*
 * Holds one app-wide service provider and resolves services from it. Initialize must run before
 * any GetService call.
 */
using System;

namespace LORNEZA.Helpers
{
    public static class ServiceHelper
    {
        private static IServiceProvider _services;

        public static void Initialize(IServiceProvider services)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public static T GetService<T>() where T : class
        {
            if (_services == null)
                throw new InvalidOperationException("ServiceHelper is not initialized. Call ServiceHelper.Initialize(app.Services) in MauiProgram.");

            // The "as" cast means an object that is registered but is not a T also gives null. In
            // that case, as with an unregistered type, the call throws instead of returning null.
            var svc = _services.GetService(typeof(T)) as T;
            if (svc == null)
                throw new InvalidOperationException($"Service {typeof(T)} is not registered in DI. " +
                    "Make sure it is added in MauiProgram.");

            return svc;
        }
    }
}
