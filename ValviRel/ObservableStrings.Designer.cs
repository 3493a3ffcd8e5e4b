namespace ValviRel {
    partial class ObservableStrings {
    }
}
