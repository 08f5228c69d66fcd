// Stand-in for the maker's IOIUSBLib, which can't be had: on Windows it asks the RENNOTIX reader
// behind a drive letter. Here no reader answers: empty strings, no action.
namespace IOIUSBLib
{
    public class USB
    {
        public static string InstanceIDFromDriveLetter(string driveLetter)
        {
            return "";
        }

        public static string GetIOIINQUIRY(string drive)
        {
            return "";
        }

        public static void GetHomeServerButtonState(string drive)
        {
        }
    }
}
