/*
 * Defines an Entity Framework 6 code-first migration that builds the first database schema:
 * fourteen tables for data sources, mail settings, users, service logs and a set of Solon tables
 * covering files, parameters, targets, transformations, logs, statistics, notifications and
 * success or failure mail settings. Up creates every table with an int identity column Id as its
 * only primary key, and Down drops the same fourteen tables in exactly the reverse order. No
 * foreign keys or indexes are declared, so columns such as solonid, TenantId, RoleId and
 * DataSourceId are plain ints whose matching is left entirely to queries.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Inital : DbMigration
    {
        /// <summary>
        /// Runs when the database is migrated forward past this migration; each CreateTable call
        /// emits one CREATE TABLE, and the anonymous type's property names become the column names
        /// exactly as written, including their lower-case and mixed spellings.
        /// </summary>
        public override void Up()
        {
            // Identity columns let the database assign Id on insert (seed 1, step 1 on SQL
            // Server), so callers never supply it; a String column with no maxLength maps to
            // nvarchar(max), which is why Name and Description here have no length limit and may
            // be null.
            CreateTable(
                "dbo.DataSources",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TenantId = c.Int(nullable: false),
                        Name = c.String(),
                        Description = c.String(),
                        IsDefault = c.Boolean(nullable: false),
                        IsSandBox = c.Boolean(nullable: false),
                        CreatedBy = c.Int(nullable: false),
                        CreatedDate = c.DateTime(nullable: false),
                        LastModifiedBy = c.Int(nullable: false),
                        LastModifiedDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Non-nullable strings with a maxLength become nvarchar(n) NOT NULL, so an insert must
            // give UserName, SmtpServerURL, AccessMethod, Email and Password, and a 101-character
            // UserName would be rejected by SQL Server; UseGlobalCredentials and MaxAttachmentSize
            // omit nullable and so become nullable bit and int.
            CreateTable(
                "dbo.EMailConfiguration",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TenantId = c.Int(nullable: false),
                        UserName = c.String(nullable: false, maxLength: 100),
                        SmtpServerURL = c.String(nullable: false, maxLength: 500),
                        OutGoingPortNo = c.String(),
                        PopServerURL = c.String(),
                        IncomingPopPortNo = c.String(),
                        AccessMethod = c.String(nullable: false, maxLength: 50),
                        IsSSLEnabled = c.Boolean(nullable: false),
                        Email = c.String(nullable: false, maxLength: 200),
                        Password = c.String(nullable: false, maxLength: 100),
                        AuthenticationUserName = c.String(maxLength: 200),
                        AuthenticationPassword = c.String(maxLength: 100),
                        UseGlobalCredentials = c.Boolean(),
                        MaxAttachmentSize = c.Int(),
                        IsActive = c.Boolean(nullable: false),
                        CreatedDate = c.DateTime(nullable: false),
                        CreatedBy = c.Int(nullable: false),
                        LastModifiedDate = c.DateTime(nullable: false),
                        LastModifiedyBy = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Holds both the identity Id and a separate non-nullable solonid, and nothing here
            // links the two; status is a Byte column, so it stores tinyint values only in the
            // range 0 to 255, and endson is the single nullable date while lastrun and nextrun
            // must always carry a value.
            CreateTable(
                "dbo.Solons",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        title = c.String(),
                        message = c.String(),
                        type = c.String(),
                        date = c.DateTime(nullable: false),
                        startson = c.DateTime(nullable: false),
                        interval = c.Int(nullable: false),
                        status = c.Byte(nullable: false),
                        endson = c.DateTime(),
                        maxwaittime = c.String(maxLength: 200),
                        lastrun = c.DateTime(nullable: false),
                        nextrun = c.DateTime(nullable: false),
                        archived = c.Boolean(nullable: false),
                        endtype = c.String(maxLength: 100),
                        runnow = c.Boolean(nullable: false),
                        endscnt = c.Int(nullable: false),
                        execcompleted = c.Int(nullable: false),
                        execsucceeded = c.Int(nullable: false),
                        execfailed = c.Int(nullable: false),
                        retrycnt = c.Int(nullable: false),
                        label = c.String(maxLength: 50),
                    })
                .PrimaryKey(t => t.Id);
            
            // Besides its own Id, this table has sfilesid and solonid as independent ints;
            // filename, filedest and type are required nvarchar columns, so an empty string is
            // accepted but null is not, while note, modifiedby and addedby may be null.
            CreateTable(
                "dbo.SolonFiles",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        sfilesid = c.Int(nullable: false),
                        solonid = c.Int(nullable: false),
                        filename = c.String(nullable: false, maxLength: 500),
                        filedest = c.String(nullable: false, maxLength: 500),
                        type = c.String(nullable: false, maxLength: 200),
                        date = c.DateTime(nullable: false),
                        status = c.Byte(nullable: false),
                        note = c.String(maxLength: 500),
                        lastmodified = c.DateTime(nullable: false),
                        modifiedby = c.String(maxLength: 50),
                        addedby = c.String(maxLength: 200),
                        embedon = c.DateTime(nullable: false),
                        lastrun = c.DateTime(nullable: false),
                        nextrun = c.DateTime(nullable: false),
                        lastExecStatus = c.Int(nullable: false),
                        runnow = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Every string here is length-bounded and nullable, while iskey, parse and decimals
            // are non-nullable, so each insert must supply them; date is stored as nvarchar(50)
            // text rather than a datetime column.
            CreateTable(
                "dbo.SolonParameters",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        name = c.String(maxLength: 200),
                        type = c.String(maxLength: 10),
                        delimiter = c.String(maxLength: 10),
                        value = c.String(maxLength: 500),
                        iskey = c.Boolean(nullable: false),
                        date = c.String(maxLength: 50),
                        fromdelimiter = c.String(maxLength: 10),
                        todelimiter = c.String(maxLength: 10),
                        decdelimiter = c.String(maxLength: 10),
                        multidelimiter = c.String(maxLength: 50),
                        parse = c.Boolean(nullable: false),
                        dictionary = c.String(maxLength: 50),
                        decimals = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Has the same four int columns as SolonSuccesses, declared in a different order;
            // since columns are created in declaration order, the physical column order of the two
            // tables differs even though their shape matches.
            CreateTable(
                "dbo.SolonOnFailures",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        jobemail = c.Int(nullable: false),
                        failemail = c.Int(nullable: false),
                        passemail = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // runduration is a Double, which maps to SQL Server float, an approximate type;
            // jobmessagelog is capped at 800 characters, so longer log text must be shortened
            // before it is saved.
            CreateTable(
                "dbo.SolonLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        lastrun = c.DateTime(nullable: false),
                        nextrun = c.DateTime(nullable: false),
                        status = c.Byte(nullable: false),
                        info = c.String(maxLength: 200),
                        lastrunstatus = c.String(maxLength: 200),
                        jobmessagelog = c.String(maxLength: 800),
                        runduration = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // All five columns are non-nullable, so a row needs explicit values for jobemail,
            // passemail and failemail; nothing constrains solonid to be unique, so several rows
            // may share one.
            CreateTable(
                "dbo.SolonSuccesses",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        jobemail = c.Int(nullable: false),
                        passemail = c.Int(nullable: false),
                        failemail = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // The two boolean flags appendcounter and appenddatetime and the splitrows pair are
            // all NOT NULL, and splitrowscount is required even when splitrows is false; user and
            // password are ordinary nvarchar(50) columns here, since this migration declares no
            // encryption or special type for them.
            CreateTable(
                "dbo.SolonTargets",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ssttargetsid = c.Int(nullable: false),
                        solonid = c.Int(nullable: false),
                        direct = c.Boolean(nullable: false),
                        finaldest = c.String(maxLength: 500),
                        tmpdest = c.String(maxLength: 500),
                        type = c.String(maxLength: 10),
                        server = c.String(maxLength: 50),
                        port = c.String(maxLength: 50),
                        messagequeue = c.String(maxLength: 50),
                        user = c.String(maxLength: 50),
                        password = c.String(maxLength: 50),
                        splitrows = c.Boolean(nullable: false),
                        splitrowscount = c.Int(nullable: false),
                        filename = c.String(maxLength: 50),
                        appendextension = c.Boolean(nullable: false),
                        httpfileuploaduri = c.String(maxLength: 100),
                        httpfiledeleteuri = c.String(maxLength: 100),
                        appendcounter = c.Boolean(nullable: false),
                        appenddatetime = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Only ints: fid and tid are stored as given with no constraint tying them to another
            // table, and sequenceno is a plain required int, so neither uniqueness nor a gap-free
            // order per solonid is enforced by the schema.
            CreateTable(
                "dbo.SolonTransformations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        transid = c.Int(nullable: false),
                        solonid = c.Int(nullable: false),
                        fid = c.Int(nullable: false),
                        tid = c.Int(nullable: false),
                        sequenceno = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Does not follow the TenantId and CreatedBy pattern of the other capitalised tables;
            // every column is required, and Message is limited to 700 characters, so a longer
            // message fails on insert unless it is cut first.
            CreateTable(
                "dbo.ServiceOrDaemonLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        LogTypeId = c.Int(nullable: false),
                        Platform = c.String(nullable: false, maxLength: 50),
                        Message = c.String(nullable: false, maxLength: 700),
                        Source = c.String(nullable: false, maxLength: 50),
                        CreatedDate = c.DateTime(nullable: false),
                        LastModifiedDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // name uses String with no length, so it is nvarchar(max) and nullable, while
            // averageduration and totalduration are required float columns.
            CreateTable(
                "dbo.SolonStatistics",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        name = c.String(),
                        averageduration = c.Double(nullable: false),
                        totalduration = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // unicode: false makes UserName, Email and Phone varchar rather than nvarchar, so
            // characters outside the database code page are not stored faithfully; Photo is a
            // Binary with no length, which maps to varbinary(max) and may be null.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TenantId = c.Int(nullable: false),
                        RoleId = c.Int(nullable: false),
                        DataSourceId = c.Int(nullable: false),
                        UserName = c.String(maxLength: 100, unicode: false),
                        Email = c.String(maxLength: 500, unicode: false),
                        FullName = c.String(),
                        IsActive = c.Boolean(nullable: false),
                        IsLocked = c.Boolean(nullable: false),
                        IsAdmin = c.Boolean(nullable: false),
                        FailedAttempts = c.Int(nullable: false),
                        LoginCount = c.Int(nullable: false),
                        Phone = c.String(maxLength: 50, unicode: false),
                        LastLoginDate = c.DateTime(nullable: false),
                        PasswordChangedDate = c.DateTime(nullable: false),
                        CreatedBy = c.Int(nullable: false),
                        LastModifiedBy = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        LanguageId = c.Int(nullable: false),
                        Photo = c.Binary(),
                        IsSystemUser = c.Boolean(nullable: false),
                        ChangePasswordOnLogin = c.Boolean(nullable: false),
                        ThemeId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Nearly every string column is declared unicode: false, producing varchar(n); for
            // example, subject and body are varchar(500), so text longer than 500 characters is
            // rejected, and senton and retrycnt are the only nullable non-string columns.
            CreateTable(
                "dbo.SolonNotifications",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        solonid = c.Int(nullable: false),
                        date = c.DateTime(nullable: false),
                        mailfrom = c.String(maxLength: 500, unicode: false),
                        mailto = c.String(maxLength: 500, unicode: false),
                        ishtml = c.Boolean(nullable: false),
                        sendattachment = c.Boolean(nullable: false),
                        mailcc = c.String(maxLength: 500, unicode: false),
                        mailbcc = c.String(maxLength: 500, unicode: false),
                        subject = c.String(maxLength: 500, unicode: false),
                        body = c.String(maxLength: 500, unicode: false),
                        lastrun = c.DateTime(nullable: false),
                        nextrun = c.DateTime(nullable: false),
                        status = c.String(maxLength: 200, unicode: false),
                        senton = c.DateTime(),
                        smtpserver = c.String(maxLength: 100, unicode: false),
                        username = c.String(maxLength: 200, unicode: false),
                        password = c.String(maxLength: 100, unicode: false),
                        port = c.String(maxLength: 50, unicode: false),
                        security = c.String(maxLength: 50, unicode: false),
                        encoding = c.String(maxLength: 50, unicode: false),
                        replyto = c.String(maxLength: 100, unicode: false),
                        retrycnt = c.Int(),
                        modifiedby = c.String(maxLength: 50, unicode: false),
                        addedby = c.String(maxLength: 50, unicode: false),
                        label = c.String(maxLength: 50, unicode: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Runs when the database is rolled back to before this migration; it drops every table Up
        /// created, so all rows in them are lost and no data is copied anywhere first.
        /// </summary>
        public override void Down()
        {
            // Tables are dropped last-created first, the exact reverse of Up; because no foreign
            // keys are declared, no drop here depends on another table having been removed before
            // it.
            DropTable("dbo.SolonNotifications");
            DropTable("dbo.Users");
            DropTable("dbo.SolonStatistics");
            DropTable("dbo.ServiceOrDaemonLogs");
            DropTable("dbo.SolonTransformations");
            DropTable("dbo.SolonTargets");
            DropTable("dbo.SolonSuccesses");
            DropTable("dbo.SolonLogs");
            DropTable("dbo.SolonOnFailures");
            DropTable("dbo.SolonParameters");
            DropTable("dbo.SolonFiles");
            DropTable("dbo.Solons");
            DropTable("dbo.EMailConfiguration");
            // DataSources, created first in Up, is removed last, which ends the rollback with none
            // of this migration's fourteen tables left in the schema.
            DropTable("dbo.DataSources");
        }
    }
}
