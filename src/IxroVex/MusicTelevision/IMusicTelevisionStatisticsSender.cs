/*
 * Contract for sending statistics about a television channel with a count of seconds.
 */
namespace MusicTelevision
{
 public interface IMusicTelevisionStatisticsSender
 {
   void SendStatistics(TelevisionChannel channel, int seconds);
 }
}
