using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace chat.Shared.ViewModels
{
    public enum PlanGroup
    {
        Plus,
        Family
    }

    /// <summary>
    /// A plan the user can buy.
    /// </summary>
    public interface IUpgradeOption
    {
        string Plan { get; }
        string Price { get; }
        void Select();
    }

    /// <summary>
    /// The upgrade screen: the current plan, the storage used and the plans on offer.
    /// </summary>
    public interface IUpgrade
    {
        string Title { get; }
        string CurrentPlan { get; }
        string ExpirationDate { get; }
        string UsedStorageString { get; }
        string ActionButtonTitle { get; }
        string PlanGroupDescription { get; }

        /// <summary>
        /// The part of the storage used, from 0 to 1.
        /// </summary>
        double UsedStorage { get; }

        bool IsCurrentPlanVisible { get; }
        bool IsPlanGroupDescriptionVisible { get; }
        bool IsPlanGroupSelectorVisible { get; }
        ObservableCollection<IUpgradeOption> UpgradeOptions { get; }
        IUpgradeOption SelectedUpgradeOption { get; }
        PlanGroup SelectedPlanGroup { get; }
        void SelectPlanGroup(PlanGroup planGroup);
        void Upgrade();
        void Back();
    }

    public class UpgradeViewModel : IUpgrade
    {
        public string Title => throw new NotImplementedException();
        public string CurrentPlan => throw new NotImplementedException();
        public string ExpirationDate => throw new NotImplementedException();
        public string UsedStorageString => throw new NotImplementedException();
        public string ActionButtonTitle => throw new NotImplementedException();
        public string PlanGroupDescription => throw new NotImplementedException();
        public double UsedStorage => throw new NotImplementedException();
        public bool IsCurrentPlanVisible => throw new NotImplementedException();
        public bool IsPlanGroupDescriptionVisible => throw new NotImplementedException();
        public bool IsPlanGroupSelectorVisible => throw new NotImplementedException();
        public ObservableCollection<IUpgradeOption> UpgradeOptions => throw new NotImplementedException();
        public IUpgradeOption SelectedUpgradeOption => throw new NotImplementedException();
        public PlanGroup SelectedPlanGroup => throw new NotImplementedException();
        public void SelectPlanGroup(PlanGroup planGroup) => throw new NotImplementedException();
        public void Upgrade() => throw new NotImplementedException();
        public void Back() => throw new NotImplementedException();
    }
}
