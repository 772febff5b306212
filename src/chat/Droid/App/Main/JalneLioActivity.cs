// JalneLioActivity, the base named by InviteContactsActivity, is another name of EvdavanBaseActivity: same contract, same members.
global using JalneLioActivity = chat.Droid.App.Common.EvdavanBaseActivity;
