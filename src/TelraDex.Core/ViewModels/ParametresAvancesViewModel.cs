/*
 * Exposes the endoscope connection settings held in Context.Configuration.Endoscope as bindable
 * strings. Each setter writes the new value and saves the whole configuration straight away.
 */
using TelraDex.Core.Services;
using TelraDex.Service;

namespace TelraDex.Core.ViewModels
{
    public class ParametresAvancesViewModel : BaseViewModel
    {
        public string IPAddress{
            get {
                return Context.Configuration.Endoscope.IPAddress;
            }
            set {
                Context.Configuration.Endoscope.IPAddress = value;
                Context.Configuration.Save();
            }
        }

        /// <summary>
        /// Both ports are stored as integers but exposed as strings for text entry.
        /// </summary>
        public string MJpegPort{
            get {
                return Context.Configuration.Endoscope.MJpegPort.ToString();
            }
            set{
                // A value that int.Parse cannot read makes it throw before Save runs, so the
                // stored port stays as it was.
                Context.Configuration.Endoscope.MJpegPort = int.Parse(value);
                Context.Configuration.Save();
            }
        }

        public string SSIDMask{
            get{
                return Context.Configuration.Endoscope.SSIDMask;
            }
            set{
                Context.Configuration.Endoscope.SSIDMask = value;
                Context.Configuration.Save();
            }
        }

        public string TCPPort{
            get{
                return Context.Configuration.Endoscope.TCPPort.ToString();
            }
            set{
                Context.Configuration.Endoscope.TCPPort = int.Parse(value);
                Context.Configuration.Save();
            }
        }

        public ParametresAvancesViewModel() : base(typeof(ParametresAvancesViewModel)) { }

    }
}
