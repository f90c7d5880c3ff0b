// Stand-in for MvvmCross (not served by any registry here): the static entry point to the IoC container.
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        private static volatile IMvxIoCProvider _ioCProvider;

        // Null until MvxIoCProvider.Initialize() has run (the setup does it at every start).
        public static IMvxIoCProvider IoCProvider
        {
            get => _ioCProvider;
            internal set => _ioCProvider = value;
        }
    }
}
