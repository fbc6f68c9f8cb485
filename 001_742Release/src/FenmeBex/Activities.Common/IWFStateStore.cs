using System.Collections.Generic;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Store of the [WFStoreProperty] values of one workflow instance.
    /// </summary>
    public interface IWFStateStore
    {
        void SaveStorePropertiesFromAction(IEnumerable<string> propertyNames);
        void RestoreStorePropertiesToAction();
    }
}
