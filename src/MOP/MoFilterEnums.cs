/*
 * Filter choices of the Music Organizer, one enum per criterion. In every enum except the
 * filter-text one, ShowAll comes first and so has value zero, the default of an unset field. The
 * other members narrow which items are shown, and the purchased filter splits non-purchased items
 * by whether they were recorded.
 */
namespace MOP
{
    /// <summary>
    /// what the filter text of the Music Organizer is matched against
    /// </summary>
    public enum EFilterTextType
    {
        SongsArtistsAlbums
    }

    public enum EShowAudioVideoType
    {
        ShowAll,
        ShowAudioOnly,
        ShowVideoOnly,
        ShowNonAudioVideoOnly
    }

    public enum EShowTormeraMyMusicType
    {
        ShowAll,
        ShowTormeraOnly,
        ShowMyMusicOnly
    }

    public enum EShowReviewedType
    {
        ShowAll,
        ShowReviewedOnly,
        ShowNotReviewedOnly
    }

    public enum EShowPurchasedRecordedType
    {
        ShowAll,
        ShowPurchasedOnly,
        ShowNotPurchasedAndRecordedOnly,
        ShowNotPurchasedAndNotRecordedOnly
    }

    public enum EShowHiddenType
    {
        ShowAll,
        ShowNotHiddenOnly
    }

    public enum EShowMediaType
    {
        ShowAll,
        ShowMediaOnly
    }
}
