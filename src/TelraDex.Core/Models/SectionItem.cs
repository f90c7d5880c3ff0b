using TelraDex.Dto;
using System.Collections.Generic;

namespace TelraDex.Core.Models
{
    public class SectionItem
    {
        /// <summary>
        /// Model de la gallerie de la liste des images
        /// </summary>
        /// <param name="headerText">Texte de la tête de liste</param>
        /// <param name="collection">Liste des images</param>
        public SectionItem(string headerText, IList<MediaDto> collection)
        {
            // The list is stored by reference, not copied, so later changes to the caller's list
            // show up in this section.
            HeaderText = headerText;
            Collection = collection;
        }

        /// <summary>Texte de la tête de liste</summary>
        public string HeaderText { get; set; }

        /// <summary>Liste des images</summary>
        public IList<MediaDto> Collection { get; set; }
    }
}
