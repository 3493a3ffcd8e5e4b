using System.Collections.ObjectModel;

namespace ValviRel
{
    /// <summary>
    /// Adds no members. It is ObservableCollection&lt;string&gt; under its own type name.
    /// </summary>
    public partial class ObservableStrings : ObservableCollection<string>
    {

    }
}
