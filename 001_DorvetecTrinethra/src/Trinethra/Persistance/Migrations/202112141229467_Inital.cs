namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Inital : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            if (SkipInitial)
                return;

            CreateTable(
                "dbo.AdvancedSettings",
                c => new
                    {
                        AdvancedSettingsID = c.Int(nullable: false, identity: true),
                        SearchAreaWidthInPercent = c.Int(nullable: false),
                        SensitiveRate = c.Double(nullable: false),
                        SegmentationThreshold = c.Double(nullable: false),
                        FacePartsWorking = c.Double(nullable: false),
                        DVParametesWorking = c.Double(nullable: false),
                        DDBescription = c.Double(nullable: false),
                        GAAuto = c.String(nullable: false, maxLength: 10, unicode: false),
                        BestPartSize = c.Int(nullable: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.AdvancedSettingsID);
            
            CreateTable(
                "dbo.AnnotationEntities",
                c => new
                    {
                        AnnotationID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        AnnotationType = c.Int(nullable: false),
                        DisplayText = c.String(),
                        X = c.Double(nullable: false),
                        Y = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.Images",
                c => new
                    {
                        ImageID = c.Int(nullable: false, identity: true),
                        VisitID = c.Int(nullable: false),
                        DocID = c.Int(nullable: false),
                        DocType = c.Int(nullable: false),
                        Status = c.String(maxLength: 100),
                        FolderGUID = c.String(maxLength: 500, unicode: false),
                        FolderName = c.String(maxLength: 500, unicode: false),
                        DentalMedicineStudyFlag = c.Boolean(nullable: false),
                        PrintFlag = c.Boolean(nullable: false),
                        Comment = c.String(maxLength: 500, unicode: false),
                        ErrorCode = c.Int(nullable: false),
                        Image = c.Binary(),
                        ImagePath = c.String(maxLength: 500, unicode: false),
                        ImageType = c.String(maxLength: 10, unicode: false),
                        StudyFlag = c.Boolean(nullable: false),
                        UseJPEGCompression = c.Boolean(nullable: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.ImageID)
                .ForeignKey("dbo.PatientVisits", t => t.VisitID)
                .Index(t => t.VisitID);
            
            CreateTable(
                "dbo.PatientVisits",
                c => new
                    {
                        VisitID = c.Int(nullable: false, identity: true),
                        PatientID = c.Long(nullable: false),
                        CheckInDateTime = c.DateTime(nullable: false, precision: 0),
                        CheckOutDateTime = c.DateTime(nullable: false, precision: 0),
                        AddedBy = c.String(nullable: false, maxLength: 500, unicode: false),
                        AddedByID = c.String(maxLength: 50, unicode: false),
                        AddedByADObjectId = c.String(maxLength: 200, unicode: false),
                        AddedByPhoneNumber = c.String(maxLength: 20, unicode: false),
                        AddedByEmail = c.String(maxLength: 200, unicode: false),
                        AddedBySite = c.String(maxLength: 100, unicode: false),
                        AddedByIPAddress = c.String(maxLength: 50, unicode: false),
                        AddedByMacAddress = c.String(maxLength: 50, unicode: false),
                        Channel = c.String(maxLength: 10, unicode: false),
                        EscodValue = c.Int(nullable: false),
                        StageComplete = c.Int(nullable: false),
                        Status = c.String(maxLength: 100),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.VisitID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            CreateTable(
                "dbo.Patients",
                c => new
                    {
                        PatientID = c.Long(nullable: false),
                        MRN = c.String(nullable: false, maxLength: 20, unicode: false),
                        Anonymized = c.Boolean(nullable: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                        Image = c.Binary(),
                    })
                .PrimaryKey(t => t.PatientID)
                .Index(t => t.MRN, unique: true);
            
            CreateTable(
                "dbo.AnnotationArrowEntities",
                c => new
                    {
                        AnnotationArrowID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        X2 = c.Double(nullable: false),
                        Y2 = c.Double(nullable: false),
                        X3 = c.Double(nullable: false),
                        Y3 = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationArrowID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.AuditTrailEntities",
                c => new
                    {
                        AuditActionType = c.Int(nullable: false, identity: true),
                        AuditEventDateTime = c.DateTime(nullable: false, precision: 0),
                        AuditEventDescription = c.String(nullable: false, maxLength: 500, unicode: false),
                    })
                .PrimaryKey(t => t.AuditActionType);
            
            CreateTable(
                "dbo.ContactDetails",
                c => new
                    {
                        ContactID = c.Int(nullable: false, identity: true),
                        PatientID = c.Long(nullable: false),
                        HomePhone = c.String(maxLength: 20, unicode: false),
                        CellPhone = c.String(maxLength: 20, unicode: false),
                        PrimaryEmail = c.String(maxLength: 150, unicode: false),
                        SecondaryEmail = c.String(maxLength: 200, unicode: false),
                        AddressLine1 = c.String(maxLength: 200, unicode: false),
                        AddressLine2 = c.String(maxLength: 200, unicode: false),
                        City = c.String(maxLength: 100, unicode: false),
                        StateProvinceRegion = c.String(maxLength: 100, unicode: false),
                        Country = c.String(maxLength: 50, unicode: false),
                        PostalCode = c.String(maxLength: 50, unicode: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.ContactID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            CreateTable(
                "dbo.Devices",
                c => new
                    {
                        DeviceID = c.Int(nullable: false, identity: true),
                        ManufacturerDeviceType = c.String(maxLength: 100, unicode: false),
                        DVWDeviceType = c.String(maxLength: 100, unicode: false),
                        Comments = c.String(maxLength: 1000, unicode: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.DeviceID);
            
            CreateTable(
                "dbo.DICOMConfigurations",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        DefaultPacsAETitle = c.String(maxLength: 50, unicode: false),
                        scpHostName = c.String(maxLength: 100, unicode: false),
                        scpPort = c.Int(nullable: false),
                        DefaultSequences = c.String(maxLength: 500, unicode: false),
                        ImplanationClassUID = c.String(maxLength: 50, unicode: false),
                        RemoveAsIs = c.Boolean(nullable: false),
                        RemoveDescriptorsWithLongValues = c.Boolean(nullable: false),
                        RetainCodesSequenceValues = c.String(maxLength: 100, unicode: false),
                        RetainDescriptorsWithCodesSequenceValues = c.String(maxLength: 100, unicode: false),
                        RetainLongFullDates = c.Boolean(nullable: false),
                        RetainLongModifDates = c.Boolean(nullable: false),
                        RetainPatientCharacteristics = c.Boolean(nullable: false),
                        RetainDeviceIdentity = c.Boolean(nullable: false),
                        ValueCharactersMaximumLength = c.Int(nullable: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.DiscandCupInformationEntities",
                c => new
                    {
                        DiscandCupInformationEntityID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        DiscandCupSide = c.String(maxLength: 20, unicode: false),
                        DiscandCupEye = c.String(maxLength: 20, unicode: false),
                        DiscandCupDevice = c.String(maxLength: 20, unicode: false),
                    })
                .PrimaryKey(t => t.DiscandCupInformationEntityID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.AnnotationEllipseEntities",
                c => new
                    {
                        AnnotationEllipseID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        Width = c.Double(nullable: false),
                        Height = c.Double(nullable: false),
                        VReal = c.Double(nullable: false),
                        HReal = c.Double(nullable: false),
                        VRealTwo = c.Double(nullable: false),
                        HRealTwo = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationEllipseID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.EmailSettings",
                c => new
                    {
                        EmailSettingsID = c.Int(nullable: false, identity: true),
                        StrSMTPServer = c.String(maxLength: 200, unicode: false),
                        StrFromEmail = c.String(maxLength: 500, unicode: false),
                        StrSystemUserName = c.String(maxLength: 100, unicode: false),
                        StrSystemUserPWD = c.String(maxLength: 100, unicode: false),
                        StrToEmail = c.String(maxLength: 500, unicode: false),
                    })
                .PrimaryKey(t => t.EmailSettingsID);
            
            CreateTable(
                "dbo.ImageAnalysis",
                c => new
                    {
                        AnalysisID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        Analysis_Ouput = c.String(maxLength: 500, unicode: false),
                        Analysis_Score = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.AnalysisID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.ImagingSettings",
                c => new
                    {
                        ImagingSettingssID = c.Int(nullable: false, identity: true),
                        SettingKey = c.String(maxLength: 10, unicode: false),
                        YearAllowedSaveImage = c.Int(nullable: false),
                        WholeImageEnhancementMangement = c.Boolean(nullable: false),
                        PartialImageEnhancementMangement = c.Boolean(nullable: false),
                        RFAITransactionHandling = c.Boolean(nullable: false),
                        RFAITransactionRecover = c.Boolean(nullable: false),
                        RFAITransactionRecheck = c.Boolean(nullable: false),
                        ConstantValue = c.Int(nullable: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.ImagingSettingssID);
            
            CreateTable(
                "dbo.LesionInformationEntities",
                c => new
                    {
                        LesionInformationEntityID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        AnnotatedArea = c.String(maxLength: 10, unicode: false),
                        AnnotatedQuadrant = c.String(maxLength: 10, unicode: false),
                        AnnotatedQuadrantAndClock = c.String(maxLength: 10, unicode: false),
                    })
                .PrimaryKey(t => t.LesionInformationEntityID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.MedicalHistories",
                c => new
                    {
                        HistoryID = c.Int(nullable: false, identity: true),
                        PatientID = c.Long(nullable: false),
                        HaveysBeenTreatedForDiabetes = c.Boolean(nullable: false),
                        TreatmentStartDate = c.DateTime(nullable: false, precision: 0),
                        DiabetesRelatedDays = c.Int(nullable: false),
                        DiabetesRelatedMonths = c.Int(nullable: false),
                        DiabetesRelatedYears = c.Int(nullable: false),
                        SmokeAtLeastOnceADay = c.Boolean(nullable: false),
                        CigarettesPerDay = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AlcoholicBeveragesPerWeek = c.Decimal(nullable: false, precision: 18, scale: 2),
                        BaselineA1C = c.Int(nullable: false),
                        HowLongApplicableDayWise = c.Int(nullable: false),
                        HowLongApplicableMonthWise = c.Int(nullable: false),
                        HowLongApplicableYearWise = c.Int(nullable: false),
                        ArePuilsDialtor = c.String(maxLength: 500, unicode: false),
                        Results = c.String(maxLength: 500, unicode: false),
                        ByWhom = c.String(maxLength: 50, unicode: false),
                        OptomitristReading = c.String(maxLength: 50, unicode: false),
                        SpecialistReading = c.String(maxLength: 50, unicode: false),
                        DoYouAreUsingSpectacles = c.String(maxLength: 500, unicode: false),
                        ForWhichEye = c.String(maxLength: 10, unicode: false),
                        ForFarVision = c.String(maxLength: 10, unicode: false),
                        ForNearVision = c.String(maxLength: 10, unicode: false),
                        Diagnosed = c.Boolean(nullable: false),
                        SnellenVisualAcquityRight = c.String(maxLength: 10, unicode: false),
                        SnellenVisualAcquityLeft = c.String(maxLength: 10, unicode: false),
                        IfyesOfWhichEye = c.String(maxLength: 10, unicode: false),
                        PerinatalRelevantHistories = c.String(maxLength: 500, unicode: false),
                        AnyDifficulties = c.String(maxLength: 500, unicode: false),
                        WhenYourFirstSchool = c.String(maxLength: 500, unicode: false),
                        DataL1Cat = c.String(maxLength: 50, unicode: false),
                        DataL2Cat = c.String(maxLength: 50, unicode: false),
                        DataL3Cat = c.String(maxLength: 50, unicode: false),
                        DataL4Cat = c.String(maxLength: 50, unicode: false),
                        DataW1Cat = c.Int(nullable: false),
                        DataW2Cat = c.Int(nullable: false),
                        DataL1Dog = c.String(maxLength: 50, unicode: false),
                        DataL2Dog = c.String(maxLength: 50, unicode: false),
                        DataL3Dog = c.String(maxLength: 50, unicode: false),
                        DataL4Dog = c.String(maxLength: 50, unicode: false),
                        DataL1Bike = c.String(maxLength: 50, unicode: false),
                        DataL2Bike = c.String(maxLength: 50, unicode: false),
                        DataL3Bike = c.String(maxLength: 50, unicode: false),
                        DataL4Bike = c.String(maxLength: 50, unicode: false),
                        DataL1ReadingBook = c.String(maxLength: 50, unicode: false),
                        DataL2ReadingBook = c.String(maxLength: 50, unicode: false),
                        DataL3ReadingBook = c.String(maxLength: 50, unicode: false),
                        DataL4ReadingBook = c.String(maxLength: 50, unicode: false),
                        DataL1Talking = c.String(maxLength: 500, unicode: false),
                        DataL2Talking = c.String(maxLength: 500, unicode: false),
                        DataL3Talking = c.String(maxLength: 500, unicode: false),
                        DataL4Talking = c.String(maxLength: 500, unicode: false),
                        DataL1Food = c.String(maxLength: 50, unicode: false),
                        DataL2Food = c.String(maxLength: 50, unicode: false),
                        DataL3Food = c.String(maxLength: 50, unicode: false),
                        DataL4Food = c.String(maxLength: 50, unicode: false),
                        DataL1Watching = c.String(maxLength: 50, unicode: false),
                        DataL2Watching = c.String(maxLength: 50, unicode: false),
                        DataL3Watching = c.String(maxLength: 50, unicode: false),
                        DataL4Watching = c.String(maxLength: 50, unicode: false),
                        DataL1Colors = c.String(maxLength: 50, unicode: false),
                        DataL2Colors = c.String(maxLength: 50, unicode: false),
                        DataL3Colors = c.String(maxLength: 50, unicode: false),
                        DataL4Colors = c.String(maxLength: 50, unicode: false),
                        AddedBy = c.String(maxLength: 500, unicode: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.HistoryID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            CreateTable(
                "dbo.PersonalDetails",
                c => new
                    {
                        InfoID = c.Int(nullable: false, identity: true),
                        PatientID = c.Long(nullable: false),
                        GenderBorn = c.String(maxLength: 10, unicode: false),
                        CurrentGender = c.String(maxLength: 10, unicode: false),
                        DVWCode = c.String(maxLength: 10, unicode: false),
                        DOB = c.DateTime(nullable: false, precision: 0),
                        FirstName = c.String(nullable: false, maxLength: 100),
                        LastName = c.String(nullable: false, maxLength: 100),
                        MiddleName = c.String(maxLength: 100),
                        IsMortal = c.String(maxLength: 20, unicode: false),
                        DateOfDeath = c.DateTime(nullable: false, precision: 0),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                        Race = c.String(maxLength: 100, unicode: false),
                    })
                .PrimaryKey(t => t.InfoID)
                .ForeignKey("dbo.Patients", t => t.PatientID)
                .Index(t => t.PatientID);
            
            CreateTable(
                "dbo.PrintSettings",
                c => new
                    {
                        PrintID = c.Int(nullable: false, identity: true),
                        PrintingToScale = c.Boolean(nullable: false),
                        ScalingWidthInCm = c.Int(nullable: false),
                        ScalingHeightInCm = c.Int(nullable: false),
                        RowCount = c.Int(nullable: false),
                        ColumnCount = c.Int(nullable: false),
                        HorizontalMarginInCm = c.Int(nullable: false),
                        VerticalMarginInCm = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.PrintID);
            
            CreateTable(
                "dbo.PupilInformationEntities",
                c => new
                    {
                        PupilInformationID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        PupilSide = c.String(maxLength: 20, unicode: false),
                        SearchAreaWidthInPercent = c.Int(nullable: false),
                        SensitiveRate = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.PupilInformationID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.ReportTemplateEntities",
                c => new
                    {
                        TemplateID = c.Int(nullable: false, identity: true),
                        ClinicName = c.String(maxLength: 200, unicode: false),
                        PatientName = c.String(maxLength: 200, unicode: false),
                        PatientAge = c.String(maxLength: 200, unicode: false),
                        StatusOfPatientVisit = c.Boolean(nullable: false),
                        StatusOfPatientVisitGiven = c.String(maxLength: 200, unicode: false),
                        Gender = c.String(maxLength: 200, unicode: false),
                        PatientID = c.String(maxLength: 200, unicode: false),
                        PatientAddressLine1 = c.String(maxLength: 500, unicode: false),
                        PatientHomePhoneNumber = c.String(maxLength: 200, unicode: false),
                        PatientAddressLine2 = c.String(maxLength: 500, unicode: false),
                        PatientCellPhoneNumber = c.String(maxLength: 200, unicode: false),
                        PatientCityCode = c.String(maxLength: 200, unicode: false),
                        PatientTeleNumber = c.String(maxLength: 200, unicode: false),
                        PatientZipCode = c.String(maxLength: 200, unicode: false),
                        PatientAddressCountry = c.String(maxLength: 200, unicode: false),
                        PatientAddressState = c.String(maxLength: 200, unicode: false),
                        PatientEmailAddress1 = c.String(maxLength: 200, unicode: false),
                        PatientEmailAddress2 = c.String(maxLength: 200, unicode: false),
                        ExaminationDate = c.String(maxLength: 200, unicode: false),
                        BodyTemperature = c.String(maxLength: 200, unicode: false),
                        ExaminedBy = c.String(maxLength: 200, unicode: false),
                        PatientMRN = c.String(maxLength: 200, unicode: false),
                        FirstName = c.String(maxLength: 200, unicode: false),
                        MiddleName = c.String(maxLength: 200, unicode: false),
                        LastName = c.String(maxLength: 200, unicode: false),
                        Suffix = c.String(maxLength: 200, unicode: false),
                        DateOfBirth = c.String(maxLength: 200, unicode: false),
                        FinancialClass = c.String(maxLength: 200, unicode: false),
                        BillingCategory = c.String(maxLength: 200, unicode: false),
                        Interpreter = c.Boolean(nullable: false),
                        AttestationSignatureFilePath = c.String(maxLength: 500, unicode: false),
                        AdmittingProvider = c.String(maxLength: 200, unicode: false),
                        ReferringProvider = c.String(maxLength: 200, unicode: false),
                        PrimaryCareProvider = c.String(maxLength: 200, unicode: false),
                        StatusOfDisplayTopDiabetes = c.Boolean(nullable: false),
                        MedicalRecommendationForTopDiabetes = c.Boolean(nullable: false),
                        LeftEyeDVPPresentStatus = c.Boolean(nullable: false),
                        LeftEyeDVPPresentBasedOnSeverity = c.Boolean(nullable: false),
                        LeftEyeDVPPresentBasedOnMaculaEdema = c.Boolean(nullable: false),
                        LeftEyeDVPPresentRecomendation = c.Boolean(nullable: false),
                        RightEyeDVPPresentStatus = c.Boolean(nullable: false),
                        RightEyeDVPPresentBasedOnSeverity = c.Boolean(nullable: false),
                        RightEyeDVPPresentBasedOnMaculaEdema = c.Boolean(nullable: false),
                        RightEyeDVPPresentRecomendation = c.Boolean(nullable: false),
                        StatusOfAdverseEventReport = c.Boolean(nullable: false),
                        AddedBy = c.String(maxLength: 500, unicode: false),
                    })
                .PrimaryKey(t => t.TemplateID);
            
            CreateTable(
                "dbo.Spoolers",
                c => new
                    {
                        SpoolerID = c.Int(nullable: false, identity: true),
                        MessageType = c.Int(nullable: false),
                        ImageID = c.Int(nullable: false),
                        DICOM_Status = c.Int(nullable: false),
                        EHR_Status = c.Int(nullable: false),
                        DorvetecCare_Status = c.Int(nullable: false),
                        Number_Of_Retry = c.Int(nullable: false),
                        ActionIdentity = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        Acknowledgement = c.String(maxLength: 1000, unicode: false),
                    })
                .PrimaryKey(t => t.SpoolerID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .ForeignKey("dbo.StatusTypes", t => t.DICOM_Status)
                .ForeignKey("dbo.StatusTypes", t => t.EHR_Status)
                .ForeignKey("dbo.StatusTypes", t => t.DorvetecCare_Status)
                .Index(t => t.ImageID)
                .Index(t => t.DICOM_Status)
                .Index(t => t.EHR_Status)
                .Index(t => t.DorvetecCare_Status);
            
            CreateTable(
                "dbo.StatusTypes",
                c => new
                    {
                        StatusTypeID = c.Int(nullable: false, identity: true),
                        Code = c.String(maxLength: 200, unicode: false),
                        Description = c.String(maxLength: 200, unicode: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.StatusTypeID);
            
            CreateTable(
                "dbo.AnnotationTextEntities",
                c => new
                    {
                        AnnotationTextID = c.Int(nullable: false, identity: true),
                        ImageID = c.Int(nullable: false),
                        AnnotationType = c.Int(nullable: false),
                        DisplayText = c.String(),
                        X = c.Double(nullable: false),
                        Y = c.Double(nullable: false),
                        X1 = c.Double(nullable: false),
                        Y1 = c.Double(nullable: false),
                        X2 = c.Double(nullable: false),
                        Y2 = c.Double(nullable: false),
                        X3 = c.Double(nullable: false),
                        Y3 = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.AnnotationTextID)
                .ForeignKey("dbo.Images", t => t.ImageID)
                .Index(t => t.ImageID);
            
            CreateTable(
                "dbo.ToolsConfigurations",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        SetAsDefault = c.Boolean(nullable: false),
                        IsBasic = c.Boolean(nullable: false),
                        IsAnnotations = c.Boolean(nullable: false),
                        IsContrast = c.Boolean(nullable: false),
                        Annotation_Text = c.String(maxLength: 100, unicode: false),
                        Annotation_Arrow = c.String(maxLength: 100, unicode: false),
                        Annotation_Ellipse = c.String(maxLength: 100, unicode: false),
                        Contrast_Content = c.String(maxLength: 200, unicode: false),
                        AddDate = c.DateTime(nullable: false, precision: 0),
                        EditDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.ID);
            
        }
    }
}
