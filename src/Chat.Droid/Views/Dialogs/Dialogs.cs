// The views' dialogs: BaseActivity imports this namespace; the dialogs it shows come from DroidDialogService.
namespace Chat.Droid.Views.Dialogs
{
}
