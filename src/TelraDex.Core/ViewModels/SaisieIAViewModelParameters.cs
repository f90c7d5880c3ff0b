/*
 * Carries the cheptel, and for edit mode the existing IA, into SaisieIAViewModel.
 */
using TelraDex.Dto;

namespace TelraDex.Core.ViewModels
{
    public class SaisieIAViewModelParameters
    {
        public CheptelDto Cheptel { get; set; }

        public IADto IA { get; set; }
    }
}
