/*
 * WCF service contract for macro licensing: users, macros, license seats, notifications, terms and
 * conditions, usage logs, and file and version uploads. Most operations come in pairs: a
 * synchronous one that takes discrete string arguments and a Task-returning one that takes a
 * single JSON string. Nearly all results are strings, apart from the terms date and the two
 * uploads. Uploads use message contracts that carry metadata in a SOAP header marked
 * MustUnderstand and the file content as a stream body. Nested data contracts fix the wire names,
 * order and required flags of the metadata.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.IO;

namespace MacroLicensing
{
    /// <summary>
    /// The Namespace sets the contract's XML namespace; changing it breaks clients built against
    /// the current contract.
    /// </summary>
    [ServiceContract( Namespace = "MacroLicensing")]
    public interface ITMLValidationService
    {
        [OperationContract]
        string AddMacro(string providerId, string tmlId, string tmlName, string toolboxId);

        [OperationContract]
        System.Threading.Tasks.Task<string> AddMacroJsonAsync(string jsonData);

        [OperationContract]
        string AddUserWithCompany(string userId, string email, string name, string phoneNumber, string company);

        [OperationContract]
        System.Threading.Tasks.Task<string> AddUserJsonAsync(string jsonTBCUser);

        /// <summary>
        /// The macro version travels as a float here, while VersionMetaData uses a double.
        /// </summary>
        [OperationContract]
        string CheckForNofications(string providerId, string tmlId, float tmlVersion, string email, string machineId, string projectId); 

        [OperationContract]
        System.Threading.Tasks.Task<string> CheckForNoficationsJsonAsync(string jsonData); 

        [OperationContract]
        System.Threading.Tasks.Task<string> CheckInSeat(string jsonCheckOutLog); 

        [OperationContract]
        System.Threading.Tasks.Task<string> CheckoutSeatAsync(string jsonCheckOutLog); 

        [OperationContract]
        string ClaimSeatEmail(string sLicense, string email, string machineId);

        [OperationContract]
        System.Threading.Tasks.Task<string> ClaimSeatJsonAsync(string jsonData);

        [OperationContract]
        string EditUserEx(string email, string name, string phoneNumber, string company, string title, bool tmlNotification, bool promoNotification, bool trainingNotification);

        [OperationContract]
        System.Threading.Tasks.Task<string> EditUserJsonAsync(string jsonTBCUser);

        /// <summary>
        /// This operation returns a DateTime rather than a string like most others.
        /// </summary>
        [OperationContract]
        DateTime GetLastTermsAndConditionsDate();

        [OperationContract]
        string GetLicenseInfo(string sLicense);

        [OperationContract]
        System.Threading.Tasks.Task<string> GetLicenseDetailsAsync(string licenseKey); 

        [OperationContract]
        System.Threading.Tasks.Task<string> GetLicensesForUserAsync(string jsonTBCUser); 

        [OperationContract]
        string GetTMLIdswithUser(string userId);

        [OperationContract]
        System.Threading.Tasks.Task<string> GetTMLIdsForTBCUserAsync(string jsonTBCUser); 

        [OperationContract]
        string GetTMLEx(string tmlId); 

        [OperationContract]
        string GetTMLJson(string jsonData); 

        [OperationContract]
        System.Threading.Tasks.Task<string> GetTMLLimitedVersionsAsync(string tmlKey);

        [OperationContract]
        System.Threading.Tasks.Task<string> GetVersionsAsync(string versionData);

        [OperationContract]
        System.Threading.Tasks.Task<string> EditVersionAsync(string versionData);

        [OperationContract]
        string GetUser(string email);

        [OperationContract]
        System.Threading.Tasks.Task<string> GetUserJsonAsync(string jsonTBCUser);

        [OperationContract]
        string UserAcceptsTermsAndConditions(string email);

        [OperationContract]
        System.Threading.Tasks.Task<string> AcceptsTermsAndConditionsJsonAsync(string jsonTBCUser);

        [OperationContract]
        string UserKeyInfo(string email, string keyInfo);

        [OperationContract]
        string ValidateMacro(string tmlId, string tmlName);

        [OperationContract]
        System.Threading.Tasks.Task<string> ValidateTMLAsync(string tmlKey);

        [OperationContract]
        string ValidateProvider(string providerId);

        [OperationContract]
        string ValidateTMLEmail(string providerId, string tmlId, string email, string machineId, string projectId); 

        [OperationContract]
        string ValidateTMLEmailJson(string jsonData); 

        [OperationContract]
        System.Threading.Tasks.Task<string> IsTMLAvailableToTBCUserAsync(string jsonData); 

        [OperationContract]
        string ValidateUserEmail(string email);

        [OperationContract]
        System.Threading.Tasks.Task<string> ValidateTBCUserAsync(string jsonTBCUser);

        [OperationContract]
        System.Threading.Tasks.Task<string> AddUsageLogsAsync(string jsonUsageList);

        [OperationContract]
        System.Threading.Tasks.Task<string> GenerateEmailAsync(string jsonData);

        /// <summary>
        /// With a Stream body, WCF streaming needs the stream to be the only body member, which is
        /// why the metadata travels as a header.
        /// </summary>
        [OperationContract]
        System.Threading.Tasks.Task<UploadResponseMessage> UploadFileAsync( FileUploadMessage msg );

        [OperationContract]
        System.Threading.Tasks.Task<VersionResponseMessage> UploadVersionAsync( VersionUploadMessage msg );

        /// <summary>
        /// Wire names are camel case; destinationFileName is required, so a message without it
        /// fails to deserialize, while sourceFileName may be missing.
        /// </summary>
        [DataContract]
        public class FileMetaData
        {
            [DataMember(Name = "sourceFileName", Order = 1, IsRequired = false)]
            public string SourceFileName;
            [DataMember(Name = "destinationFileName", Order = 2, IsRequired = true)]
            public string DestinationFileName;

            /// <summary>
            /// DataContractSerializer creates instances without calling constructors, so no
            /// parameterless constructor is needed for deserialization.
            /// </summary>
            public FileMetaData(string sourceFileName, string destinationFileName)
            {
                SourceFileName = sourceFileName;
                DestinationFileName = destinationFileName;
            }
        }

        [MessageContract]
        public class FileUploadMessage
        {
            /// <summary>
            /// MustUnderstand makes the receiver fault if it can't process this header.
            /// </summary>
            [MessageHeader(MustUnderstand = true)]
            public FileMetaData MetaData;
            [MessageBodyMember(Order = 1)]
            public Stream FileByteStream;
        }

        [MessageContract]
        public class UploadResponseMessage
        {
            /// <summary>
            /// The result goes back as a header only; the response has no body members.
            /// </summary>
            [MessageHeader(MustUnderstand = true)]
            public string Results;
        }


        [DataContract]
        public class VersionMetaData
        {
            /// <summary>
            /// Data contracts serialize enum members by name, so renaming a member changes the wire
            /// format.
            /// </summary>
            public enum VersionState
            {
                None = 0,
                Test = 1,
                Production = 2
            }

            /// <summary>
            /// Members are written sorted by Order, not by declaration: versionNumber, description,
            /// state, overrideVersion, macroKey, isPython3.
            /// </summary>
            [DataMember(Name = "overrideVersion", Order = 4, IsRequired = false)]
            public bool OverrideVersion;
            [DataMember(Name = "versionNumber", Order = 1, IsRequired = true)]
            public double VersionNumber;
            [DataMember(Name = "description", Order = 2, IsRequired = false)]
            public string Description;
            [DataMember(Name = "macroKey", Order = 5, IsRequired = true)]
            public Guid MacroKey;
            [DataMember(Name = "isPython3", Order = 6, IsRequired = false)]
			public bool IsPython3 = false;
            [DataMember(Name = "state", Order = 3, IsRequired = false)]
            public VersionState State = VersionState.Test; // DataMember is not required. If you do not handshake with WCF then it will be defaulted to None. 

            /// <summary>
            /// Every field is set from the arguments, so the initializer defaults only matter to
            /// code that bypasses this constructor.
            /// </summary>
            public VersionMetaData(Guid macroKey, double versionNumber, string description, bool overrideVersion, VersionState state, bool isPython3)
            {
                MacroKey = macroKey;
                OverrideVersion = overrideVersion;
                VersionNumber = versionNumber;
                Description = description;
                State = state;
                IsPython3 = isPython3;
            }
        }

        /// <summary>
        /// Same shape as FileUploadMessage: the metadata goes in a required header and the macro
        /// file goes as the stream body.
        /// </summary>
        [MessageContract]
        public class VersionUploadMessage
        {
            [MessageHeader(MustUnderstand = true)]
            public VersionMetaData VersionData;
            [MessageBodyMember(Order = 1)]
            public Stream FileByteStream;
        }

        [MessageContract]
        public class VersionResponseMessage
        {
            /// <summary>
            /// The resulting version comes back as a string header.
            /// </summary>
            [MessageHeader(MustUnderstand = true)]
            public string Version;
        }
    }
}
