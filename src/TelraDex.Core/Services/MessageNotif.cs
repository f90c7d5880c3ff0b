/*
 * MvvmCross messenger message that carries a count and a notification type; the type is "IA" when
 * omitted.
 */
using MvvmCross.Plugin.Messenger;

namespace TelraDex.Core.Services
{
    public class MessageNotif : MvxMessage
    {
        public int nombre;
        public string typeNotif;
        public MessageNotif(object sender, int nombre, string typeNotif = "IA") : base(sender)
        {
            this.nombre = nombre;
            this.typeNotif = typeNotif;
        }
    }
}
