using Cirrious.MvvmCross.ViewModels;

namespace Chat.Core.Hints
{
    /// <summary>Asks the presenter to take the screen in front off the back stack.</summary>
    public class RemoveBackEntryPresentationHint : MvxPresentationHint
    {
    }
}
