// Stand-in for Dark Tonic's Master Audio (DarkTonic.MasterAudio): two files import the namespace
// and use nothing from it. The internal type only makes the namespace exist for them.
namespace DarkTonic.MasterAudio
{
    internal static class Imported
    {
    }
}
