using System;
using System.Threading.Tasks;

namespace TelraDex.Core.Models
{
    /// <summary>
    /// Command returns a Task so the click action can run asynchronously. This model only stores it
    /// and never invokes it.
    /// </summary>
    public class ItemMenuModel
    {
        /// <summary>Icone de l'item</summary>
        public string Icon { get; set; }

        /// <summary>Label de l'item</summary>
        public string Label { get; set; }

        /// <summary>Commande enclanchée lors du click sur l'item du menu</summary>
        public Func<Task> Command { get; set; }
    }
}
