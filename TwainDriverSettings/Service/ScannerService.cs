/*
 * Keeps the registered scanners in one of two ini stores, a per-user (AppData) file and a shared
 * (public documents) file, plus one definition ini per scanner that holds connection and
 * credential values. The main file has a [Setting] section (RegNum count, DefaultUse slot, Type of
 * the default) and numbered ScannerN sections. A slot is free when its values are empty, and a
 * scan ends at the first slot whose key has no value. Each public method reads the chosen file
 * afresh into _data, edits it and writes it back, so no ini state is carried between calls. A
 * directory of "1" or true selects the per-user store.
 */
using IniParser.Model;

using System;
using System.Collections.ObjectModel;
using System.Linq;

using TwainDriverSettings.Converters;
using TwainDriverSettings.Models;
using TwainDriverSettings.Services;
using TwainDriverSettings.Utilities;

namespace TwainDriverSettings.Service
{
    /// <summary>
    /// Loads and manages the registered scanners.
    /// </summary>
    public class ScannerService : IScannerService
    {
        /// <summary>
        /// Scratch space for whichever file the current method read; every method reloads it before
        /// use.
        /// </summary>
        private IniData _data;

        private IniData _subData;

        /// <summary>
        /// Chooses the store LoadScanners reads: true for the per-user file and its definition
        /// folder, false for the shared ones.
        /// </summary>
        private bool _directoryPath;

        /// <summary>
        /// All three services are resolved from App.Current.Services as the instance is created, so
        /// the container must be ready first.
        /// </summary>
        private IConfigurationFileService _ConfigurationFileService = (IConfigurationFileService) App.Current.Services.GetService(typeof(IConfigurationFileService));

        private IDeviceModelService _deviceModelService = (IDeviceModelService)App.Current.Services.GetService(typeof(IDeviceModelService));

        private ICryptographyService _cryptographyService = (ICryptographyService)App.Current.Services.GetService(typeof(ICryptographyService));

        /// <summary>
        /// Filled by LoadScanners, which appends without clearing it, and replaced by a sorted copy
        /// in GetScanners.
        /// </summary>
        public ObservableCollection<ScannerModel> scanner = new ObservableCollection<ScannerModel>();

        public BooleanConverter converter = new BooleanConverter();
        public ScannerService() { }

        public bool DirectoryPath 
        {
            get { return _directoryPath; }
            set { _directoryPath = value; }
        }

        /// <summary>
        /// Walks the ScannerN sections from slot 1 upward. For each filled slot it reads that
        /// scanner's definition file from the matching folder and builds one ScannerModel combining
        /// both files.
        /// </summary>
        public void LoadScanners()
        {
            _data = _directoryPath ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            for (var slot = 1; ; slot++) 
            {
                // A slot with no Pos value reads as null and ends the loop. A slot emptied by
                // DeleteScanner keeps an empty Pos and is passed over without ending it. With
                // slots 1 and 3 filled, slot 2 cleared and slot 4 absent, two scanners load and
                // the loop stops at 4.
                if (_data[string.Concat("Scanner", slot)]["Pos"] == null)
                {
                    break;
                }
                if (_data[string.Concat("Scanner", slot)]["Pos"] != "")
                {

                    if (_directoryPath)
                    {
                        _subData = _ConfigurationFileService.ReadUserSpecificTwainDefFileData(_data[string.Concat("Scanner", slot)]["DefFile"]);
                    }
                    else
                    {
                        _subData = _ConfigurationFileService.ReadSharedTwainDefFileData(_data[string.Concat("Scanner", slot)]["DefFile"]);
                    }

                    // Names are stored Base64-encoded and credentials encrypted, so both are
                    // turned back here. IsDefault gets a check mark only when the slot number
                    // equals [Setting] DefaultUse: DefaultUse "2" marks the scanner in slot 2
                    // whatever its Pos. A missing ScannerAddress becomes an empty string, and Type
                    // comes from the model list, not from the file.
                    scanner.Add(new ScannerModel
                    {
                        Name = _cryptographyService.Base64Decode(_data[string.Concat("Scanner", slot)]["Name"]),

                        Model = _data[("Scanner" + slot)]["Model"],

                        Type = _deviceModelService.GetDeviceType(_data[string.Concat("Scanner", slot)]["Model"]),

                        DefFile = _data[string.Concat("Scanner", slot)]["DefFile"],

                        Pos = _data[string.Concat("Scanner", slot)]["Pos"],

                        LastScan = _data[string.Concat("Scanner", slot)]["LastScan"],

                        ScanList = _data[string.Concat("Scanner", slot)]["ScanList"],

                        IsDefault = slot.ToString() == _data["Setting"]["DefaultUse"] ? "✓" : "",

                        Unit = _subData["Contents"]["Unit"],

                        Ssl = converter.ConvertIntStringtoBoolString(_subData["Contents"]["SSL"]),

                        Compression = _subData["Contents"]["Compression"],

                        CompressionGray = _subData["Contents"]["CompressionGray"],

                        Address = _subData["Contents"]["ScannerAddress"] == null ? string.Empty : _subData["Contents"]["ScannerAddress"],

                        Auth = _subData["Authentication"]["Auth"],

                        Username = _cryptographyService.DecryptString(_subData["Authentication"]["UserName"]),

                        Password = _cryptographyService.DecryptString(_subData["Authentication"]["Password"]),

                        Account = _subData["Authentication"]["Account"],

                        Id = _subData["Authentication"]["ID"],
                    });
                }
            }
        }
        public ObservableCollection<ScannerModel> GetScanners()
        {
            // Sorts numerically by Pos, so Pos 10 follows Pos 2 instead of preceding it as a
            // string sort would. The field itself is replaced, so a reference to the old
            // collection keeps the old order.
            scanner = new ObservableCollection<ScannerModel>(scanner.OrderBy(i => Convert.ToInt32(i.Pos)));

            return scanner;
        }
        /// <summary>
        /// Places the new scanner in the first slot whose Name is empty or missing, so freed slots
        /// are reused before the list grows. Its Pos is the current RegNum, which puts it last in
        /// order, and RegNum then rises by one. With RegNum "2" and slots 1 and 2 filled, Scanner3
        /// gets Pos "2" and LastScan "N_LSTSCN3.xml", and RegNum becomes "3".
        /// </summary>
        public bool CreateScanner(ScannerModel Scanner)
        {
            _data = Scanner.NewDirectory == "1" ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            string filePath = Scanner.NewDirectory == "1" ? FilePathsUtilities.UserSpecificSubDirectoryPath : FilePathsUtilities.SharedSubDirectoryPath;

            for (var slot = 1; ; slot++)
            {
                if (_data[string.Concat("Scanner", slot)]["Name"] == null ||
                    _data[string.Concat("Scanner", slot)]["Name"] == "")
                {
                    // Only the first registration into an empty store sets DefaultUse; later
                    // additions leave the existing default alone.
                    if (slot == 1 & _data["Setting"]["RegNum"] == 0.ToString())
                    {
                        _data["Setting"]["DefaultUse"] = slot.ToString();
                    }

                    _data[string.Concat("Scanner", slot)]["Name"] = _cryptographyService.Base64Encode(Scanner.Name);

                    _data[string.Concat("Scanner", slot)]["Model"] = Scanner.Model;

                    _data[string.Concat("Scanner", slot)]["DefFile"] = string.Format(FilePathsUtilities.InitialDefFile, slot);

                    _data[string.Concat("Scanner", slot)]["Pos"] = _data["Setting"]["RegNum"];

                    _data[string.Concat("Scanner", slot)]["LastScan"] = string.Concat("N_LSTSCN", slot, ".xml");

                    _data[string.Concat("Scanner", slot)]["ScanList"] = string.Concat("N_SCNLST", slot, ".xml");

                    // RegNum is parsed as an integer, so it must hold a number; ReadAppDataData
                    // seeds a new per-user file with "0".
                    _data["Setting"]["RegNum"] = (int.Parse(_data["Setting"]["RegNum"]) + 1).ToString();

                    // The main file is saved first; the definition file is created and filled
                    // afterwards.
                    if (Scanner.NewDirectory == "1")
                    {
                        _ConfigurationFileService.WriteAppData(_data);
                    }
                    else
                    {
                        _ConfigurationFileService.WritePublicDocument(_data);
                    }

                    // Creates an empty definition file named from the slot number, the same name
                    // just stored as DefFile, and closes the handle at once.
                    using (System.IO.File.Create(filePath + string.Format(FilePathsUtilities.InitialDefFile, slot)))
                    {
                        _subData = new IniData();
                    }

                    _subData.Sections.AddSection("Contents");

                    _subData.Sections.AddSection("Authentication");

                    _subData["Contents"].AddKey("Unit", Scanner.Unit);

                    _subData["Contents"].AddKey("ScannerAddress", Scanner.Address);

                    _subData["Contents"].AddKey("Compression", Scanner.Compression);

                    _subData["Contents"].AddKey("CompressionGray", Scanner.CompressionGray);

                    // SSL goes through the converter opposite to the one LoadScanners uses. The
                    // user name and password are stored encrypted, and null or empty values are
                    // written as empty strings.
                    _subData["Contents"].AddKey("SSL", converter.ConvertBoolStringtoIntString(Scanner.Ssl));

                    _subData["Authentication"].AddKey("UserName", _cryptographyService.EncryptString(Scanner.Username));

                    _subData["Authentication"].AddKey("Password", _cryptographyService.EncryptString(Scanner.Password));

                    _subData["Authentication"].AddKey("Auth", Scanner.Auth);

                    _subData["Authentication"].AddKey("Account", Scanner.Account);

                    _subData["Authentication"].AddKey("ID", Scanner.Id);

                    if (Scanner.NewDirectory == "1") 
                    {
                        _ConfigurationFileService.WriteUserSpecificTwainDefFileData(string.Format(FilePathsUtilities.InitialDefFile, slot), _subData);
                    }
                    else
                    {
                        _ConfigurationFileService.WriteSharedTwainDefFileData(string.Format(FilePathsUtilities.InitialDefFile, slot), _subData);
                    }

                    break;
                }
            }

            return true;
        }
        /// <summary>
        /// When the store changes, the scanner is removed from the old store and created again in
        /// the new one, renamed first if its name is already taken there. It then gets a new slot,
        /// Pos and definition file.
        /// </summary>
        public bool UpdateScanner(ScannerModel Scanner)
        {
            if (Scanner.NewDirectory != Scanner.OldDirectory)
            {
                DeleteScanner(Scanner);

                Scanner.Name = ChangeIfDuplicateName(Scanner.Name, Scanner.NewDirectory);

                CreateScanner(Scanner);

                return true;
            }

            _data = Scanner.NewDirectory == "1" ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            for (var slot = 1; ; slot++)
            {
                // The slot is found by Pos, not by name or slot number, so Scanner.Pos must hold
                // the value loaded from this store.
                if (_data[string.Concat("Scanner", slot)]["Pos"] == Scanner.Pos)
                {
                    _data[string.Concat("Scanner", slot)]["Name"] = _cryptographyService.Base64Encode(Scanner.Name);

                    _data[string.Concat("Scanner", slot)]["Model"] = Scanner.Model;

                    // Only the default scanner's Type in [Setting] is refreshed, because that key
                    // mirrors the model type of the default.
                    if (slot.ToString() == _data["Setting"]["DefaultUse"])
                    {
                        _data["Setting"]["Type"] = _deviceModelService.GetDeviceType(Scanner.Model);
                    }

                    if (Scanner.NewDirectory == "1")
                    {
                        _ConfigurationFileService.WriteAppData(_data);
                    }
                    else
                    {
                        _ConfigurationFileService.WritePublicDocument(_data);
                    }

                    // The definition file is rebuilt from a fresh IniData, so keys not set below
                    // are not carried over from the old file. Its name comes from the slot, as in
                    // CreateScanner.
                    _subData = new IniData();

                    _subData["Contents"]["Unit"] = Scanner.Unit;

                    _subData["Contents"]["ScannerAddress"] = Scanner.Address;

                    _subData["Contents"]["Compression"] = Scanner.Compression;

                    _subData["Contents"]["CompressionGray"] = Scanner.CompressionGray;

                    _subData["Contents"]["SSL"] = converter.ConvertBoolStringtoIntString(Scanner.Ssl);

                    _subData["Authentication"]["UserName"] = _cryptographyService.EncryptString(Scanner.Username);

                    _subData["Authentication"]["Password"] = _cryptographyService.EncryptString(Scanner.Password);

                    _subData["Authentication"]["Auth"] = Scanner.Auth;

                    _subData["Authentication"]["Account"] = Scanner.Account;

                    _subData["Authentication"]["ID"] = Scanner.Id;

                    if (Scanner.NewDirectory == "1")
                    {
                        _ConfigurationFileService.WriteUserSpecificTwainDefFileData(string.Format(FilePathsUtilities.InitialDefFile, slot), _subData);
                    }
                    else
                    {
                        _ConfigurationFileService.WriteSharedTwainDefFileData(string.Format(FilePathsUtilities.InitialDefFile, slot), _subData);
                    }

                    break;
                }
            }

            return true;
        }
        /// <summary>
        /// Works in the store named by OldDirectory and finds the target by Pos. Every other slot
        /// with a larger Pos moves down by one, so positions stay consecutive: deleting Pos 1 from
        /// 0, 1, 2 leaves 0, 1. The cleared slot keeps its section with empty values so later scans
        /// step over it, and RegNum drops by one.
        /// </summary>
        public void DeleteScanner(ScannerModel selectedScanner)
        {
            _data = selectedScanner.OldDirectory == "1" ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            string filePath = selectedScanner.OldDirectory == "1" ? FilePathsUtilities.UserSpecificSubDirectoryPath : FilePathsUtilities.SharedSubDirectoryPath;

            for (var slot = 1; ; slot++)
            {
                if (_data[string.Concat("Scanner", slot)]["Pos"] == null)
                {
                    break;
                }

                if (_data[string.Concat("Scanner", slot)]["Pos"] != string.Empty)
                {
                    if (_data[string.Concat("Scanner", slot)]["Pos"] == selectedScanner.Pos)
                    {
                        // When the default is deleted, the default moves to the scanner that was at
                        // Pos 1 if the deleted one was at Pos 0 (earlier slots already hold it as
                        // 0), otherwise to the one just before it.
                        if (slot == int.Parse(_data["Setting"]["DefaultUse"]))
                        {
                            if (selectedScanner.Pos == 0.ToString())
                            {
                                for (var newDefaultSlot = 1; ; newDefaultSlot++)
                                {
                                    if (_data[string.Concat("Scanner", newDefaultSlot)]["Pos"] == null)
                                    {
                                        break;
                                    }

                                    // Example: the default at Pos 0 is deleted from slot 2 while
                                    // slot 1 held Pos 1. Slot 1 was already lowered to 0 earlier
                                    // in this loop, so it matches 0 and becomes DefaultUse, with
                                    // Type taken from its model.
                                    if (_data[string.Concat("Scanner", newDefaultSlot)]["Pos"] == (newDefaultSlot < slot ? 0 : 1).ToString())
                                    {
                                        
                                        _data["Setting"]["DefaultUse"] = newDefaultSlot.ToString();

                                        _data["Setting"]["Type"] = _deviceModelService.GetDeviceType(_data[string.Concat("Scanner", newDefaultSlot)]["Model"]);

                                        break;
                                    }
                                }
                            }
                            else 
                            {
                                for (var newDefaultSlot = 1; ; newDefaultSlot++)
                                {
                                    // Slots below the deleted Pos are never renumbered, so the
                                    // scanner just before it still holds Pos - 1. Deleting the
                                    // default at Pos 3 makes the slot holding Pos 2 the default.
                                    if (_data[string.Concat("Scanner", newDefaultSlot)]["Pos"] == (int.Parse(selectedScanner.Pos) - 1).ToString())
                                    {
                                        _data["Setting"]["DefaultUse"] = newDefaultSlot.ToString();

                                        _data["Setting"]["Type"] = _deviceModelService.GetDeviceType(_data[string.Concat("Scanner", newDefaultSlot)]["Model"]);

                                        break;
                                    }
                                }
                            }

                            if (int.Parse(_data[string.Concat("Scanner", slot)]["Pos"]) == int.Parse(selectedScanner.Pos) - 1)
                            {
                                _data["Setting"]["DefaultUse"] = slot.ToString();

                                _data["Setting"]["Type"] = _deviceModelService.GetDeviceType(_data[string.Concat("Scanner", slot)]["Model"]);

                                break;
                            }

                        }

                        // The definition file is deleted from the old store's folder, using the
                        // DefFile name, before that key is cleared.
                        System.IO.File.Delete(filePath + _data[string.Concat("Scanner", slot)]["DefFile"]);

                        _data[string.Concat("Scanner", slot)]["Name"] = string.Empty;

                        _data[string.Concat("Scanner", slot)]["Model"] = string.Empty;

                        _data[string.Concat("Scanner", slot)]["Pos"] = string.Empty;

                        _data[string.Concat("Scanner", slot)]["DefFile"] = string.Empty;

                        _data[string.Concat("Scanner", slot)]["LastScan"] = string.Empty;

                        _data[string.Concat("Scanner", slot)]["ScanList"] = string.Empty;

                        _data["Setting"]["RegNum"] = (int.Parse(_data["Setting"]["RegNum"]) - 1).ToString();


                    }
                    else if (int.Parse(_data[string.Concat("Scanner", slot)]["Pos"]) > int.Parse(selectedScanner.Pos))
                    {
                        _data[string.Concat("Scanner", slot)]["Pos"] = (int.Parse(_data[string.Concat("Scanner", slot)]["Pos"]) - 1).ToString();
                    }
                }

            }

            // All changes, including the moved default and the lowered positions, reach disk in
            // this single write after the loop.
            if (selectedScanner.OldDirectory == "1")
            {
                _ConfigurationFileService.WriteAppData(_data);
            }

            else
            {
                _ConfigurationFileService.WritePublicDocument(_data);
            }
  
        }
        /// <summary>
        /// Finds the scanner by comparing Base64-encoded names, as they are stored, so names must
        /// be unique within the store. The first match becomes DefaultUse, and [Setting] Type
        /// follows its model.
        /// </summary>
        public void SetDefaultScanner(ScannerModel scanner) 
        {
            _data = scanner.NewDirectory == "1" ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            for (var slot = 1; ; slot++)
            {
                if (_data[string.Concat("Scanner", slot)]["Name"] == _cryptographyService.Base64Encode(scanner.Name))
                {
                    _data["Setting"]["DefaultUse"] = slot.ToString();

                    _data["Setting"]["Type"] = _deviceModelService.GetDeviceType(scanner.Model);

                    if (scanner.NewDirectory == "1")
                    {
                        _ConfigurationFileService.WriteAppData(_data);

                        break;
                    }
                    else 
                    {
                        _ConfigurationFileService.WritePublicDocument(_data);

                        break;
                    }

                }
            }
        }
        /// <summary>
        /// Appends (1), (2) and so on while the candidate name is found; each new candidate is
        /// checked again from the first slot.
        /// </summary>
        public string ChangeIfDuplicateName(string name, string directory)
        {
            var suffix = 1;

            var newName = name;

            _data = directory == "1" ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            for (var slot = 1; ; slot++)
            {
                // Only a missing Name ends the scan; cleared slots hold an empty Name and are
                // passed over.
                if (_data[string.Concat("Scanner", slot)]["Name"] == null )
                {
                    break;
                }
                if (_data[string.Concat("Scanner", slot)]["Name"] == _cryptographyService.Base64Encode(newName))
                {
                    // The suffix goes on the original name, not on the last candidate: with "Scan"
                    // and "Scan(1)" taken, the result is "Scan(2)", not "Scan(1)(1)".
                    newName = name + "(" + suffix + ")";

                    suffix++;

                    slot = 0;
                }

            }

            return newName;
            
        }
        /// <summary>
        /// Directory true checks the per-user store and false the shared one. The name is compared
        /// in its Base64 form against each slot up to the first missing Name.
        /// </summary>
        public bool CheckIfNameIsDuplicate(string Name, bool Directory)
        {
            _data = Directory ? _ConfigurationFileService.ReadAppDataData() : _ConfigurationFileService.ReadPublicDocumentData();

            for (var slot = 1; ; slot++)
            {
                if (_data[string.Concat("Scanner", slot)]["Name"] == null)
                {
                    break;
                }
                if (_data[string.Concat("Scanner", slot)]["Name"] == _cryptographyService.Base64Encode(Name))
                {
                    return true;
                }
            }

            return false;

        }
        /// <summary>
        /// Any Path value other than "0", including a missing one, reports the per-user store.
        /// </summary>
        public bool ReturnDirectoryPath()
        {
            _data = _ConfigurationFileService.ReadConfigurationPathSettingFile();

            if (_data["Setting"]["Path"] == "0")
            {
                return false;
            }

            return true;

        }
        /// <summary>
        /// Writes "1" for the per-user store or "0" for the shared one, the values
        /// ReturnDirectoryPath reads back.
        /// </summary>
        public bool UpdateDirectoryPath(bool directory)
        {
            _data = _ConfigurationFileService.ReadConfigurationPathSettingFile();

            if (!directory)
            {
                _data["Setting"]["Path"] = "0";
            }

            if (directory)
            {
                _data["Setting"]["Path"] = "1";
            }

            _ConfigurationFileService.WriteConfigurationPathSettingFile(_data);

            return true;

        }
    }
}
