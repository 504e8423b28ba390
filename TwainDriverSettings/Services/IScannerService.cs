/*
 * Manages the scanner list: loading it, handing it out as an observable collection for binding,
 * and creating, updating, deleting and setting a default scanner. It also checks for and changes
 * duplicate names, and holds a bool DirectoryPath setting that can be read directly or updated
 * with a success result.
 */
using System.Collections.ObjectModel;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Services
{
    internal interface IScannerService
    {
        void LoadScanners();

        ObservableCollection<ScannerModel> GetScanners();

        bool CreateScanner(ScannerModel scanner);

        bool UpdateScanner(ScannerModel scanner);

        void DeleteScanner(ScannerModel scanner);

        void SetDefaultScanner(ScannerModel scanner);

        string ChangeIfDuplicateName(string name, string directory);

        /// <summary>
        /// With directory set, the per-user list is searched, otherwise the shared one.
        /// </summary>
        bool CheckIfNameIsDuplicate(string name, bool directory);

        bool ReturnDirectoryPath();

        bool UpdateDirectoryPath(bool directoryPath);

        bool DirectoryPath { get; set; }
    }
}
