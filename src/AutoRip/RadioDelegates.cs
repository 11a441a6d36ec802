namespace AutoRip
{
    // UI events raised by RTBusinessLogic and RadioFavoritesBusinessLogic
    public delegate void showSoftStopMessageDelegate(bool forceStop);

    public delegate void showRecordingJobFailedMessage_Delegate(string message);

    public delegate bool showRadioRestrictionsWishHuntingWarningMessage_Delegate(System.Windows.Window parent);

    // the favourites list is full
    public delegate void showFavWarningMessage_1Delegate(int currentCount, int toAddCount, int max);

    // true: add as many as fit
    public delegate bool showFavWarningMessage_2Delegate(int currentCount, int toAddCount, int max);
}
