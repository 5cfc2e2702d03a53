/*
 * Groups view models or service parameters by CategoryKey into Grouping collections. There is one
 * group per distinct key, in order of first appearance, and each group's display text comes from
 * its first item's category name.
 */
using System.Collections.ObjectModel;
using System.Linq;
using alraBex.ViewModels;

namespace alraBex.Helpers
{
    public class GroupingHelper
    {
        public static ObservableCollection<Grouping<string, InfoDetailViewModel>> GetInfoDetailGrouping(System.Collections.Generic.IList<InfoDetailViewModel> infoDetailList)
        {
            // Example: items with keys A, B, A give two groups, A holding two items and B holding
            // one.
            var grouped = infoDetailList.GroupBy(infoDetail => infoDetail.CategoryKey)
            .Select(infoDetailGroup => new Grouping<string, InfoDetailViewModel>(infoDetailGroup.Key, infoDetailGroup, infoDetailGroup.FirstOrDefault()?.Category));
            // The grouping query is deferred and runs here, when the collection copies it.
            return new ObservableCollection<Grouping<string, InfoDetailViewModel>>(grouped);
        }

        public static ObservableCollection<Grouping<string, ServiceParameter>> GetServiceParameterGrouping(System.Collections.Generic.IList<ServiceParameter> serviceParameterList)
        {
            var grouped = serviceParameterList.GroupBy(serviceParameter => serviceParameter.CategoryKey)
            .Select(serviceParameterGroup => new Grouping<string, ServiceParameter>(serviceParameterGroup.Key, serviceParameterGroup, serviceParameterGroup.FirstOrDefault()?.CategoryName));
            return new ObservableCollection<Grouping<string, ServiceParameter>>(grouped);
        }
    }
}
