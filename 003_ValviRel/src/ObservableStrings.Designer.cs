namespace ValviRel {
    internal class ObservableStrings {
    }
}
