/*
 * Names the columns of a file list as int values numbered from zero in declaration order, so
 * inserting a member shifts every later value.
 */
namespace MOP
{
    public enum FileListColumns : int
    {
        ColumnTrackName = 0,
        ColumnArtist,
        ColumnAlbum,
        ColumnYear,
        ColumnTrackNumber,
        ColumnGenre,
        ColumnSongDuration,
        ColumnQuality,
        ColumnRecordingTime,
        ColumnBitrate,
        ColumnSize,
        ColumnPath
    }
}
