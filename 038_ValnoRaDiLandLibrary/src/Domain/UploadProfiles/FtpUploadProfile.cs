/*
 * Holds the settings of an FTP upload target and opens connections from them. Every setting is a
 * named custom property with a default that is returned when the property is unset.
 * AfterConstruction seeds port 21, passive mode and no resume, and OnSaving keeps Name equal to
 * ServerHost. ConnectToFtp is the one connection path, used both by the job that GetJob creates
 * and by VerifyConnectivity. The caller owns the returned client and must disconnect and dispose
 * it.
 */
namespace ValnoRa.DiLand.Library.Domain.UploadProfiles
{
    using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("FTP")]
    public class FtpUploadProfile : UploadProfile
    {
        public FtpUploadProfile(Session session) : base(session)
        {
        }

        /// <summary>
        /// Name is set from serverHost here and again on each save of an object that is not
        /// deleted.
        /// </summary>
        public FtpUploadProfile(Session session, string serverHost, string userName, string password) : base(session)
        {
            this.Name = serverHost;
            this.ServerHost = serverHost;
            this.UserName = userName;
            this.Password = password;
        }

        [Exportable]
        [DomainField("S_Config_FtpUploadProfile_BaseDirectory", DomainFieldType.String), NonPersistent]
        public string BaseDirectory
        {
            get => 
                GetCustomPropertyValue<string>("BaseDirectory", null);
            set => 
                SetCustomPropertyValue<string>("BaseDirectory", value);
        }

        [Exportable(Overwrite=false), NonPersistent, DomainField("S_Config_FtpUploadProfile_FileTransferMode", DomainFieldType.FtpUploadProfileFileTransferMode)]
        public FtpUploadProfileFileTransferMode FileTransferMode
        {
            // An unset value reads as Ftp.
            get => 
                GetCustomPropertyValue<FtpUploadProfileFileTransferMode>("FileTransferMode", FtpUploadProfileFileTransferMode.Ftp);
            set => 
                SetCustomPropertyValue("FileTransferMode", value);
        }

        [DomainField("S_Config_FtpUploadProfile_PassiveMode", DomainFieldType.Boolean), Exportable, NonPersistent]
        public bool PassiveMode
        {
            get => 
                GetCustomPropertyValue<bool>("PassiveMode", false);
            set => 
                SetCustomPropertyValue<bool>("PassiveMode", value);
        }

        [Exportable(Overwrite=false), DomainField("S_Config_FtpUploadProfile_Password", DomainFieldType.PasswordWithConfirmation), NonPersistent]
        public string Password
        {
            get => 
                GetCustomPropertyValue<string>("Password", null);
            set => 
                SetCustomPropertyValue<string>("Password", value);
        }

        [Exportable, DomainField("S_Config_FtpUploadProfile_ResumeUploadEnabled", DomainFieldType.Boolean), NonPersistent]
        public bool ResumeUploadEnabled
        {
            get => 
                GetCustomPropertyValue<bool>("ResumeUploadEnabled", false);
            set => 
                SetCustomPropertyValue<bool>("ResumeUploadEnabled", value);
        }

        [NonPersistent, DomainField("S_Config_FtpUploadProfile_ServerHost", DomainFieldType.String), Exportable]
        public string ServerHost
        {
            get => 
                GetCustomPropertyValue<string>("ServerHost", null);
            set => 
                SetCustomPropertyValue<string>("ServerHost", value);
        }

        [DomainField("S_Config_FtpUploadProfile_ServerPort", DomainFieldType.Integer), NonPersistent, Exportable]
        public int ServerPort
        {
            // An unset value reads as 0; new objects get 21 from AfterConstruction.
            get => 
                GetCustomPropertyValue<int>("ServerPort", 0);
            set => 
                SetCustomPropertyValue<int>("ServerPort", value);
        }

        [Exportable(Overwrite=false), NonPersistent, DomainField("S_Config_FtpUploadProfile_UserName", DomainFieldType.String)]
        public string UserName
        {
            get => 
                GetCustomPropertyValue<string>("UserName", null);
            set => 
                SetCustomPropertyValue<string>("UserName", value);
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.ServerPort = 0x15;
            this.PassiveMode = true;
            this.ResumeUploadEnabled = false;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public IFtp ConnectToFtp()
        {
            // The timeout of 300000 ms is five minutes.
            FileTransferClient ftpClient = new FileTransferClient {
                FtpPassiveMode = this.PassiveMode,
                Timeout = 300000
            };
            ftpClient.Settings.SendDataAsynchronously = true;
            Rebex.Net.FileTransferMode mode;
            // The profile's enum is mapped onto Rebex's by member name; a name Rebex does not
            // define falls back to plain Ftp.
            if (!Enum.TryParse<Rebex.Net.FileTransferMode>(this.FileTransferMode.ToString(), out mode))
            {
                mode = Rebex.Net.FileTransferMode.Ftp;
            }
            // Connect, login, binary type and the optional base directory run in this order. The
            // returned client therefore already sits in BaseDirectory, and every relative path the
            // upload job uses resolves against it.
            ftpClient.Connect(this.ServerHost, this.ServerPort, mode);
            ftpClient.Login(this.UserName, this.Password);
            ftpClient.TransferType = TransferType.Binary;
            if (!string.IsNullOrEmpty(this.BaseDirectory))
            {
                ftpClient.ChangeDirectory(this.BaseDirectory);
            }
            return ftpClient;
        }

        /// <summary>
        /// The names match the custom property keys used above; commas separate groups and "+"
        /// joins the names inside a group.
        /// </summary>
        public override string GetCustomFields() => 
            "ServerHost+ServerPort,FileTransferMode,UserName+Password,PassiveMode+ResumeUploadEnabled,BaseDirectory";

        public override Job GetJob(ICollection<object> transferOrderKeys)
        {
            return new FtpUploadOrdersJob(this, transferOrderKeys);
        }

        public override void VerifyConnectivity()
        {
            // Opens and then closes a connection. A failure to connect, to log in or to enter
            // BaseDirectory surfaces as an exception from ConnectToFtp.
            using (IFtp ftp = this.ConnectToFtp())
            {
                ftp.Disconnect();
            }
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            // Each missing value adds its own resource key, so several errors can be reported
            // together; port, mode and base directory are not checked.
            if (string.IsNullOrEmpty(this.ServerHost))
            {
                add("S_Config_FtpUploadProfile_Errors_ServerHostIsMandatory");
            }
            if (string.IsNullOrEmpty(this.UserName))
            {
                add("S_Config_FtpUploadProfile_Errors_UserNameIsMandatory");
            }
            if (string.IsNullOrEmpty(this.Password))
            {
                add("S_Config_FtpUploadProfile_Errors_PasswordIsMandatory");
            }
        }

        protected override void OnSaving()
        {
            base.OnSaving();
            // Deleted objects are skipped, so their Name is left as it was.
            if (!base.IsDeleted)
            {
                this.Name = this.ServerHost;
            }
        }
    }
}
