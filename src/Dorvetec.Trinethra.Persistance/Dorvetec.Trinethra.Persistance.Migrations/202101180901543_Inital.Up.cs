/*
 * Builds the first Entity Framework 6 migration step, which creates the whole SQL Server schema
 * for a patient imaging store. The schema covers patients and their visits, contact, personal and
 * medical-history rows, and images with their annotation, measurement and analysis records. It
 * also creates spooler and status rows and several standalone settings tables. Up either returns
 * at once when SkipInitial is true or issues one CreateTable per table, each with its primary key
 * and any foreign keys and indexes. The foreign keys run Patients to PatientVisits to Images to
 * the per-image tables, with Spoolers also pointing three times at StatusTypes, so rows must be
 * inserted parent first.
 */
namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Inital : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Called by the migrator when the database moves up to this migration. Each CreateTable,
        /// with its chained PrimaryKey, ForeignKey and Index calls, records schema operations that
        /// are turned into SQL after Up returns, not executed on the spot. Every key column is an
        /// int identity, so the database assigns key values and inserts leave them out. Columns
        /// given unicode: false map to non-Unicode varchar columns. A String column with no
        /// maxLength maps to a max-length column. Columns without nullable: false accept NULL.
        /// </summary>
        public override void Up()
        {
            // When SkipInitial is true, no operations are recorded and applying the migration
            // leaves the schema untouched. When it is false against a database that already holds
            // these tables, the first CreateTable fails on the existing table name.
            if (SkipInitial)
                return;

            // Standalone table with no foreign keys. The six double columns are non-nullable, so
            // an insert that omits them stores 0 rather than NULL. ProductCode is capped at 10
            // non-Unicode characters, and longer values are rejected by the database rather than
            // truncated silently.
            CreateTable(
                "dbo.AdvancedSettings",
                c => new
                    {
                        AdvancedSettingsID = c.Int(nullable: false, identity: true),
                        Glare = c.Double(nullable: false),
                        Artifact = c.Double(nullable: false),
                        DiskSaturation = c.Double(nullable: false),
                        Uniformity = c.Double(nullable: false),
                        Darkness = c.Double(nullable: false),
                        Normal = c.Double(nullable: false),
                        ProductCode = c.String(maxLength: 10, unicode: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.AdvancedSettingsID);
            
            // Text annotation rows hang off Images through ImageID. The offsets are stored as
            // doubles named as percentages, so their meaning depends on how the reading code
            // scales them. The foreign key is declared without cascade delete, so an image row
            // cannot be deleted while annotation rows still point at it. The index on ImageID
            // speeds the lookup of all annotations for one image.
            CreateTable(
                "dbo.AnnotationEntities",
                c => new
                    {
                        AnnotationID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        AnnotationText = c.String(maxLength: 500, unicode: false),
                        Offset_X_Percentage = c.Double(nullable: false),
                        Offset_Y_Percentage = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Central image table: every row must name an existing PatientVisits row through
            // VisitID. Annotation, arrow, ellipse, text, disc-and-cup, lesion, pupil, analysis and
            // spooler rows all reference it. DeviceID and ImageToolID are required ints but carry
            // no foreign key here, so the database does not check them against Devices or any
            // other table. ThumbNail is the only nullable column besides the strings. IsDeleted is
            // a plain flag column, so marking an image deleted does not by itself remove any row.
            CreateTable(
                "dbo.Images",
                c => new
                    {
                        ImageID = c.Int(nullable: false, identity: true),
                        VisitID = c.Int(nullable: false),
                        ImageType = c.Int(nullable: false),
                        ImageCaptureMode = c.Int(nullable: false),
                        LocationDetails = c.String(maxLength: 100, unicode: false),
                        ImagePath = c.String(maxLength: 500, unicode: false),
                        VideoPath = c.String(maxLength: 500, unicode: false),
                        IsVideo = c.Boolean(nullable: false),
                        IsVideoExtracted = c.Boolean(nullable: false),
                        IsImported = c.Boolean(nullable: false),
                        DeviceID = c.Int(nullable: false),
                        ImageToolID = c.Int(nullable: false),
                        Laterality = c.String(maxLength: 50, unicode: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                        Brightness = c.Int(nullable: false),
                        Contrast = c.Int(nullable: false),
                        IsAddinReport = c.Boolean(nullable: false),
                        Sharpness = c.Int(nullable: false),
                        ThumbNail = c.Binary(),
                        IsDeleted = c.Boolean(nullable: false),
                        IsEdited = c.Boolean(nullable: false),
                        FocusRegion = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ImageID)
                .ForeignKey("dbo.PatientVisits", t => t.VisitID)
                .Index(t => t.VisitID);
            
            // Each visit belongs to one patient through a required PatientID with a non-cascading
            // foreign key. A patient with visits therefore cannot be deleted until the visits, and
            // the images under them, are removed first. ReportGenerated and CurrentWeight are the
            // only nullable non-string columns, so a visit can exist before any report time or
            // weight is recorded.
            CreateTable(
                "dbo.PatientVisits",
                c => new
                    {
                        VisitID = c.Int(nullable: false, identity: true),
                        PatientID = c.Int(nullable: false),
                        VisitDate = c.DateTime(nullable: false),
                        Complaint = c.String(maxLength: 500, unicode: false),
                        Medication = c.String(maxLength: 500, unicode: false),
                        IsImported = c.Boolean(nullable: false),
                        Active = c.Boolean(nullable: false),
                        OSFindings = c.String(maxLength: 500, unicode: false),
                        ODFindings = c.String(maxLength: 500, unicode: false),
                        Recommondation = c.String(maxLength: 500, unicode: false),
                        VisitLocation = c.String(maxLength: 500, unicode: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                        ReportName = c.String(maxLength: 200, unicode: false),
                        ReportGenerated = c.DateTime(),
                        Location = c.String(maxLength: 100, unicode: false),
                        Notes = c.String(maxLength: 200, unicode: false),
                        ProductName = c.String(maxLength: 100, unicode: false),
                        POG = c.String(maxLength: 50, unicode: false),
                        PMA = c.String(maxLength: 50, unicode: false),
                        Pathology = c.String(maxLength: 50, unicode: false),
                        ReferredDoctor = c.String(maxLength: 100, unicode: false),
                        CurrentWeight = c.Int(),
                        Classification = c.String(maxLength: 50, unicode: false),
                        Operator = c.String(maxLength: 50, unicode: false),
                        ReadingDoctor = c.String(maxLength: 50, unicode: false),
                    })
                .PrimaryKey(t => t.VisitID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            // Root of the patient data. The unique index on MRN makes the database reject a second
            // patient with the same MRN. Because MRN is nullable and a SQL Server unique index
            // treats NULLs as equal, at most one patient row can have a NULL MRN. PatientPhoto is
            // an unbounded binary column.
            CreateTable(
                "dbo.Patients",
                c => new
                    {
                        PatientID = c.Int(nullable: false, identity: true),
                        MRN = c.String(maxLength: 20, unicode: false),
                        Active = c.Boolean(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                        PatientPhoto = c.Binary(),
                        IsImported = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.PatientID)
                .Index(t => t.MRN, unique: true);
            
            // Arrow shapes drawn on an image, with the same geometry columns as the ellipse and
            // text shape tables. Width and Height plus PositionTop and PositionLeft give a box,
            // while Angle and CenterX or CenterY give its rotation. All values are non-nullable
            // doubles, so an omitted value is stored as 0. Like the other per-image tables, it
            // uses a non-cascading foreign key and an index on ImageID.
            CreateTable(
                "dbo.AnnotationArrowEntities",
                c => new
                    {
                        AnnotationArrowID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        Width = c.Double(nullable: false),
                        Height = c.Double(nullable: false),
                        PositionTop = c.Double(nullable: false),
                        PositionLeft = c.Double(nullable: false),
                        Angle = c.Double(nullable: false),
                        CenterX = c.Double(nullable: false),
                        CenterY = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationArrowID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Free-standing change log with no foreign keys. The target table and row are
            // identified only by the text columns DataTableModelName and pkValue. Deleting the
            // audited row leaves its history intact, and nothing here checks that pkValue still
            // exists. The old and new values are capped at 500 non-Unicode characters each.
            CreateTable(
                "dbo.AuditTrailEntities",
                c => new
                    {
                        AuditTrailID = c.Int(nullable: false, identity: true),
                        DataTableModelName = c.String(maxLength: 100, unicode: false),
                        pkValue = c.String(maxLength: 50, unicode: false),
                        ColumnName = c.String(maxLength: 100, unicode: false),
                        OldValue = c.String(maxLength: 500, unicode: false),
                        NewValue = c.String(maxLength: 500, unicode: false),
                        UpdatedBy = c.String(maxLength: 100, unicode: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.AuditTrailID);
            
            // Contact rows reference Patients through a required PatientID. The index on PatientID
            // is not unique, so the schema allows more than one contact row per patient. Code that
            // reads one contact per patient has to choose among them itself.
            CreateTable(
                "dbo.ContactDetails",
                c => new
                    {
                        ContactID = c.Int(nullable: false, identity: true),
                        PatientID = c.Int(nullable: false),
                        Mobile = c.String(maxLength: 20, unicode: false),
                        Phone = c.String(maxLength: 20, unicode: false),
                        Email = c.String(maxLength: 150, unicode: false),
                        AddressLine1 = c.String(maxLength: 200, unicode: false),
                        AddressLine2 = c.String(maxLength: 200, unicode: false),
                        City = c.String(maxLength: 200, unicode: false),
                        State = c.String(maxLength: 100, unicode: false),
                        Country = c.String(maxLength: 100, unicode: false),
                        Zip = c.String(maxLength: 50, unicode: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ContactID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            // Standalone device table. Images.DeviceID is not bound to it by a foreign key, so the
            // database does not keep the two in step.
            CreateTable(
                "dbo.Devices",
                c => new
                    {
                        DeviceID = c.Int(nullable: false, identity: true),
                        DeviceNumber = c.String(maxLength: 50, unicode: false),
                        BomVersion = c.String(maxLength: 50, unicode: false),
                        DmrVersion = c.String(maxLength: 50, unicode: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.DeviceID);
            
            // Standalone configuration table keyed by an identity ID. Both port columns are
            // required ints with no range check, so the database accepts any int value, including
            // zero or negative numbers.
            CreateTable(
                "dbo.DICOMConfigurations",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        AETitle = c.String(maxLength: 50, unicode: false),
                        IPAddress = c.String(maxLength: 50, unicode: false),
                        Port = c.Int(nullable: false),
                        IsDICOMServer = c.Boolean(nullable: false),
                        DICOMServerName = c.String(maxLength: 100, unicode: false),
                        DICOMAETitle = c.String(maxLength: 50, unicode: false),
                        DICOMIPAddress = c.String(maxLength: 50, unicode: false),
                        DICOMPort = c.Int(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // Per-image disc and cup data. All three payload columns are strings without maxLength
            // or unicode: false, so they become unbounded Unicode columns. The point lists and
            // measurements are stored as whole text values rather than as rows, and the database
            // does not parse or check that text.
            CreateTable(
                "dbo.DiscandCupInformationEntities",
                c => new
                    {
                        DiscandCupInformationEntityID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        DiscPoints = c.String(),
                        CupPoints = c.String(),
                        MeasurementValues = c.String(),
                    })
                .PrimaryKey(t => t.DiscandCupInformationEntityID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Ellipse shapes on an image. The layout matches the arrow and text shape tables
            // column for column except for the key name, so a change to the shape geometry has to
            // be made in all three tables.
            CreateTable(
                "dbo.AnnotationEllipseEntities",
                c => new
                    {
                        AnnotationEllipseID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        Width = c.Double(nullable: false),
                        Height = c.Double(nullable: false),
                        PositionTop = c.Double(nullable: false),
                        PositionLeft = c.Double(nullable: false),
                        Angle = c.Double(nullable: false),
                        CenterX = c.Double(nullable: false),
                        CenterY = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationEllipseID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Standalone mail settings with no date columns, unlike most settings tables here.
            // PatientMailBody has unicode: false but no maxLength, so it becomes an unbounded
            // non-Unicode column. The subject, by contrast, is capped at 200 characters.
            CreateTable(
                "dbo.EmailSettings",
                c => new
                    {
                        EmailSettingsID = c.Int(nullable: false, identity: true),
                        Provider = c.String(maxLength: 50, unicode: false),
                        PatientMailSubject = c.String(maxLength: 200, unicode: false),
                        PatientMailBody = c.String(unicode: false),
                        GmailSecretID = c.String(maxLength: 500, unicode: false),
                        GmailClientID = c.String(maxLength: 500, unicode: false),
                    })
                .PrimaryKey(t => t.EmailSettingsID);
            
            // Analysis results per image. Result is unbounded non-Unicode text, and AnalysisType
            // is a plain int with no foreign key. An image can have many analysis rows, including
            // several of the same type, because nothing here makes ImageID and AnalysisType unique
            // together.
            CreateTable(
                "dbo.ImageAnalysis",
                c => new
                    {
                        AnalysisID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        Result = c.String(unicode: false),
                        AnalysisType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.AnalysisID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Standalone imaging preferences. The key column name ImagingSettingssID is what the
            // database will hold, so any mapping or raw SQL has to use that exact spelling.
            // ImagePreview and AutoGain are unconstrained ints.
            CreateTable(
                "dbo.ImagingSettings",
                c => new
                    {
                        ImagingSettingssID = c.Int(nullable: false, identity: true),
                        ImageFormat = c.String(maxLength: 10, unicode: false),
                        ImagePreview = c.Int(nullable: false),
                        LateralityDetection = c.Boolean(nullable: false),
                        PosteriorIRImages = c.Boolean(nullable: false),
                        AnteriorIRImages = c.Boolean(nullable: false),
                        DiscMarking = c.Boolean(nullable: false),
                        PupilMarking = c.Boolean(nullable: false),
                        AutoGain = c.Int(nullable: false),
                        AiGradingEnabled = c.Boolean(nullable: false),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ImagingSettingssID);
            
            // Per-image lesion data. MousePosition, ListofPoints and Boundary are unbounded
            // Unicode strings, so the shapes are held as serialized text that the database does
            // not parse. The foreign key is non-cascading, as in the other image children.
            CreateTable(
                "dbo.LesionInformationEntities",
                c => new
                    {
                        LesionInformationEntityID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        MousePosition = c.String(),
                        ListofPoints = c.String(),
                        Boundary = c.String(),
                    })
                .PrimaryKey(t => t.LesionInformationEntityID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Medical history rows reference Patients through PatientID with a foreign key and
            // index. VisitID is required but has neither, so the database does not check it
            // against PatientVisits, and deleting a visit leaves these rows in place. The decimal
            // columns use precision 18 and scale 2, so a value such as 120.456 is stored as
            // 120.46, and up to 16 digits fit before the point. Those decimals are non-nullable
            // and default to 0 when omitted. HeadacheType and WearingGlasses are the only nullable
            // booleans, which allows an unanswered state as well as true and false. Several Left
            // columns allow 500 characters where their Right counterparts allow 50, so equal input
            // can fit on one side and be rejected on the other.
            CreateTable(
                "dbo.MedicalHistories",
                c => new
                    {
                        HistoryID = c.Int(nullable: false, identity: true),
                        PatientID = c.Int(nullable: false),
                        VisitID = c.Int(nullable: false),
                        CataractLeft = c.String(maxLength: 10, unicode: false),
                        CataractRight = c.String(maxLength: 10, unicode: false),
                        CataractFMHX = c.Boolean(nullable: false),
                        CataractNotes = c.String(maxLength: 500, unicode: false),
                        EyeSurgeryLeft = c.String(maxLength: 10, unicode: false),
                        EyeSurgeryRight = c.String(maxLength: 10, unicode: false),
                        EyeSurgeryFMHX = c.Boolean(nullable: false),
                        EyeSurgeryNotes = c.String(maxLength: 500, unicode: false),
                        GlaucomaLeft = c.String(maxLength: 50, unicode: false),
                        GlaucomaRight = c.String(maxLength: 50, unicode: false),
                        GlaucomaFMHX = c.Boolean(nullable: false),
                        GlaucomaNotes = c.String(maxLength: 500, unicode: false),
                        RetinopathyLeft = c.String(maxLength: 50, unicode: false),
                        RetinopathyRight = c.String(maxLength: 50, unicode: false),
                        RetinopathyFMHX = c.Boolean(nullable: false),
                        RetinopathyNotes = c.String(maxLength: 500, unicode: false),
                        Diabetes = c.String(maxLength: 50, unicode: false),
                        DiabetesFMHX = c.Boolean(nullable: false),
                        DiabetesNotes = c.String(maxLength: 500, unicode: false),
                        HeartDisease = c.String(maxLength: 50, unicode: false),
                        HeartDiseaseFMHX = c.Boolean(nullable: false),
                        HeartDiseaseNotes = c.String(maxLength: 500, unicode: false),
                        HyperTension = c.String(maxLength: 50, unicode: false),
                        HyperTensionFMHX = c.Boolean(nullable: false),
                        HyperTensionNotes = c.String(maxLength: 500, unicode: false),
                        weightType = c.String(maxLength: 50, unicode: false),
                        BpSys = c.Decimal(nullable: false, precision: 18, scale: 2),
                        BpDya = c.Decimal(nullable: false, precision: 18, scale: 2),
                        HemoglobinA = c.Int(nullable: false),
                        FBS = c.Int(nullable: false),
                        PPBS = c.Int(nullable: false),
                        DefectiveVisonNotes = c.String(maxLength: 500, unicode: false),
                        DefectiveVisonLeft = c.String(maxLength: 50, unicode: false),
                        DefectiveVisonRight = c.String(maxLength: 50, unicode: false),
                        HeadacheType = c.Boolean(),
                        HeadacheNotes = c.String(maxLength: 500, unicode: false),
                        TraumaNotes = c.String(maxLength: 500, unicode: false),
                        TraumaLeft = c.String(maxLength: 500, unicode: false),
                        TraumaRight = c.String(maxLength: 50, unicode: false),
                        LossVisionNotes = c.String(maxLength: 500, unicode: false),
                        LossVisionLeft = c.String(maxLength: 500, unicode: false),
                        LossVisionRight = c.String(maxLength: 500, unicode: false),
                        PainNotes = c.String(maxLength: 500, unicode: false),
                        PainLeft = c.String(maxLength: 50, unicode: false),
                        PainRight = c.String(maxLength: 50, unicode: false),
                        WateringNotes = c.String(maxLength: 500, unicode: false),
                        WateringLeft = c.String(maxLength: 50, unicode: false),
                        WateringRight = c.String(maxLength: 50, unicode: false),
                        DischargeNotes = c.String(maxLength: 500, unicode: false),
                        DischargeLeft = c.String(maxLength: 50, unicode: false),
                        DischargeRight = c.String(maxLength: 50, unicode: false),
                        WearingGlasses = c.Boolean(),
                        WearingGlassesNotes = c.String(maxLength: 500, unicode: false),
                        OtherOcularSurgery = c.String(maxLength: 50, unicode: false),
                        OtherOcularSurgeryNotes = c.String(maxLength: 500, unicode: false),
                        IOPLeft = c.String(maxLength: 10, unicode: false),
                        IOPRight = c.String(maxLength: 10, unicode: false),
                        IOPNotes = c.String(maxLength: 500, unicode: false),
                        DiabetesDuration = c.String(maxLength: 50, unicode: false),
                        HypertentionDuration = c.String(maxLength: 50, unicode: false),
                        HeartdieseaseDuration = c.String(maxLength: 50, unicode: false),
                        CancerDuration = c.String(maxLength: 50, unicode: false),
                        CancerNotes = c.String(maxLength: 500, unicode: false),
                        HeartdieseaseNotes = c.String(maxLength: 500, unicode: false),
                        HypertentionNotes = c.String(maxLength: 500, unicode: false),
                        Height = c.Decimal(nullable: false, precision: 18, scale: 2),
                        weight = c.Decimal(nullable: false, precision: 18, scale: 2),
                        GlassPrescription = c.String(maxLength: 500, unicode: false),
                    })
                .PrimaryKey(t => t.HistoryID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            // Personal details reference Patients through a non-unique PatientID index, so the
            // schema allows several detail rows per patient. Age, DateOfBirth and BirthWeight are
            // nullable, so either the age or the birth date can be stored without the other. The
            // database does nothing to keep Age and DateOfBirth consistent.
            CreateTable(
                "dbo.PersonalDetails",
                c => new
                    {
                        InfoID = c.Int(nullable: false, identity: true),
                        PatientID = c.Int(nullable: false),
                        Salutation = c.String(maxLength: 10, unicode: false),
                        FirstName = c.String(maxLength: 100, unicode: false),
                        LastName = c.String(maxLength: 100, unicode: false),
                        Gender = c.String(maxLength: 10, unicode: false),
                        Age = c.Int(),
                        DateOfBirth = c.DateTime(),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                        BirthWeight = c.Int(),
                        IdProffType = c.String(maxLength: 100, unicode: false),
                        IdProffNumber = c.String(maxLength: 100, unicode: false),
                        ParentName = c.String(maxLength: 200, unicode: false),
                    })
                .PrimaryKey(t => t.InfoID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            // Standalone print settings table. The colour and brightness columns are plain
            // required ints with no range check, so the database accepts values outside any 0 to
            // 255 colour range.
            CreateTable(
                "dbo.PrintSettings",
                c => new
                    {
                        PrintID = c.Int(nullable: false, identity: true),
                        IsLock = c.Boolean(nullable: false),
                        RedValue = c.Int(nullable: false),
                        GreenValue = c.Int(nullable: false),
                        BlueValue = c.Int(nullable: false),
                        Brightness = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.PrintID);
            
            // Pupil marking per image. PointXY holds the position as a string of up to 30
            // characters, while Height and Width are ints, unlike the double geometry in the shape
            // tables. OpacityPercentage is a double with no range check at the database level.
            CreateTable(
                "dbo.PupilInformationEntities",
                c => new
                    {
                        PupilInformationID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        PointXY = c.String(maxLength: 30, unicode: false),
                        Height = c.Int(nullable: false),
                        Width = c.Int(nullable: false),
                        OpacityPercentage = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.PupilInformationID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Standalone report layout table. All of its text columns are unbounded Unicode
            // strings with no length caps. Each header and footer position has a text column
            // paired with an IsHeader or IsFooter flag, so reading code has to check the flag
            // before using the text. ImagesinMultipage is a required int.
            CreateTable(
                "dbo.ReportTemplateEntities",
                c => new
                    {
                        TemplateID = c.Int(nullable: false, identity: true),
                        TemplateName = c.String(),
                        TemplateMode = c.String(),
                        HeaderSpace = c.Boolean(nullable: false),
                        HeaderTextCenter = c.String(),
                        HeaderTextRight = c.String(),
                        HeaderTextLeft = c.String(),
                        FooterLeftText = c.String(),
                        FooterRightText = c.String(),
                        FooterCenterText = c.String(),
                        PageType = c.String(),
                        FileStoredLocation = c.String(),
                        HeaderImageLocation = c.String(),
                        FooterImageLocation = c.String(),
                        IsPasswordProtection = c.Boolean(nullable: false),
                        ImagesinMultipage = c.Int(nullable: false),
                        ImageBackground = c.Boolean(nullable: false),
                        IsHeaderLeft = c.Boolean(nullable: false),
                        IsHeaderCenter = c.Boolean(nullable: false),
                        IsHeaderRight = c.Boolean(nullable: false),
                        IsFooterLeft = c.Boolean(nullable: false),
                        IsFooterCenter = c.Boolean(nullable: false),
                        IsFooterRight = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.TemplateID);
            
            // Spooler rows track how far each item has gone through the DICOM, EHR and
            // DorvetecCare paths. Each of the three status columns is a required foreign key into
            // StatusTypes, so every spooler insert needs three StatusTypes IDs that already exist.
            // ImageID is nullable, so a spooler row can exist without an image, but a non-null
            // value must match an Images row. VisitID is nullable with no foreign key or index, so
            // the database does not check it. Each status column gets its own index, which
            // supports queries filtered by a single status.
            CreateTable(
                "dbo.Spoolers",
                c => new
                    {
                        SpoolerID = c.Int(nullable: false, identity: true),
                        VisitID = c.Int(),
                        ImageID = c.Int(),
                        DICOM_Status = c.Int(nullable: false),
                        EHR_Status = c.Int(nullable: false),
                        DorvetecCare_Status = c.Int(nullable: false),
                        DCMFile_Path = c.String(),
                    })
                .PrimaryKey(t => t.SpoolerID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .ForeignKey("dbo.StatusTypes", t => t.DICOM_Status)
                .ForeignKey("dbo.StatusTypes", t => t.DorvetecCare_Status)
                .ForeignKey("dbo.StatusTypes", t => t.EHR_Status)
                .Index(t => t.ImageID)
                .Index(t => t.DICOM_Status)
                .Index(t => t.EHR_Status)
                .Index(t => t.DorvetecCare_Status);
            
            // Lookup table referenced three times by Spoolers. Its rows must be present before any
            // spooler row is inserted, and a status row still in use by any spooler cannot be
            // deleted, because the foreign keys do not cascade. KEY and DESC are unbounded strings
            // with no uniqueness index, so two status rows may share the same KEY.
            CreateTable(
                "dbo.StatusTypes",
                c => new
                    {
                        StatusTypeID = c.Int(nullable: false, identity: true),
                        KEY = c.String(),
                        DESC = c.String(),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.StatusTypeID);
            
            // Text shapes on an image. These add AnnotationText to the arrow and ellipse geometry,
            // and they are separate from AnnotationEntities, which places text by percentage
            // offsets instead. Deleting an image requires removing these rows first, as for the
            // other non-cascading image children.
            CreateTable(
                "dbo.AnnotationTextEntities",
                c => new
                    {
                        AnnotationTextID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        AnnotationText = c.String(maxLength: 500, unicode: false),
                        Width = c.Double(nullable: false),
                        Height = c.Double(nullable: false),
                        PositionTop = c.Double(nullable: false),
                        PositionLeft = c.Double(nullable: false),
                        Angle = c.Double(nullable: false),
                        CenterX = c.Double(nullable: false),
                        CenterY = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationTextID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            // Standalone tool settings keyed by an identity ID. The location and restore-point
            // columns are unbounded Unicode strings that the database does not check.
            // IsDICOMServer also appears in DICOMConfigurations, so the schema holds that flag in
            // two places and nothing here keeps the two copies equal.
            CreateTable(
                "dbo.ToolsConfigurations",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        IsDICOMServer = c.Boolean(nullable: false),
                        IsDorvetecCare = c.Boolean(nullable: false),
                        IsRemoteTransfer = c.Boolean(nullable: false),
                        RemoteTransferLocation = c.String(),
                        BackupLocation = c.String(),
                        RestorePoint = c.String(),
                        AuditRecordingsLocation = c.String(),
                        DateCreated = c.DateTime(nullable: false),
                        DateUpdated = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
        }
    }
}
