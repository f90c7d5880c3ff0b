using MvvmCross.ViewModels;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Dernière image reçue du flux de l'endoscope.
    /// </summary>
    public class EndoscopeService : MvxNotifyPropertyChanged
    {
        private byte[] currentFrame;

        public byte[] CurrentFrame
        {
            get => currentFrame;
            // SetProperty compares arrays by reference: a new array raises a change, while
            // refilling the same array raises nothing.
            set => SetProperty(ref currentFrame, value);
        }
    }
}
