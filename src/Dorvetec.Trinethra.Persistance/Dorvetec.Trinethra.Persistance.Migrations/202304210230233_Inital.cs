namespace Dorvetec.Trinethra.Persistance.Migrations;

using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

[GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
public sealed partial class Inital : DbMigration, IMigrationMetadata
{
    string IMigrationMetadata.Id => "202304210230233_Inital";

    string IMigrationMetadata.Source => null;

    string IMigrationMetadata.Target => Resources.GetString("Target");

    public override void Up()
    {
        CreateTable(
            "dbo.AppSettings",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                Name = c.String(nullable: false, maxLength: 100),
                ContextCode = c.String(maxLength: 100),
                ContextDescription = c.String(maxLength: 255),
                CDateTIme = c.DateTime(),
                MDateTIme = c.DateTime(),
                CUID = c.Int(),
                MUID = c.Int(),
                Active = c.Boolean(),
            })
            .PrimaryKey(t => t.Id);
        
        CreateTable(
            "dbo.AppSettingsItem",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                AppSettings_Id = c.Int(nullable: false),
                Key = c.String(nullable: false, maxLength: 100),
                Value = c.String(nullable: false, maxLength: 200),
            })
            .PrimaryKey(t => t.Id)
            .ForeignKey("dbo.AppSettings", t => t.AppSettings_Id, cascadeDelete: true)
            .Index(t => t.AppSettings_Id);
        
        CreateTable(
            "dbo.DbEntities",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                UId = c.Int(nullable: false),
                RecVersion = c.Int(),
                CUID = c.Int(),
                CDateTIme = c.DateTime(),
                MUID = c.Int(),
                MDateTIme = c.DateTime(),
                Active = c.Boolean(),
                EntityCode = c.String(nullable: false, maxLength: 100),
                EntityName = c.String(nullable: false, maxLength: 150),
                EntityDescription = c.String(maxLength: 250),
                EntityGroup = c.String(maxLength: 100),
                EntityRelatedType = c.String(maxLength: 50),
                EntityRelatedTypeName = c.String(maxLength: 500),
                EntityConfidentiaLevel = c.String(maxLength: 50),
                EntityMappedTable = c.String(maxLength: 255),
            })
            .PrimaryKey(t => t.Id);
        
        CreateTable(
            "dbo.DbEntityDefinition",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                DbEntityId = c.Int(nullable: false),
                Code = c.String(nullable: false, maxLength: 100),
                FieldName = c.String(nullable: false, maxLength: 50),
                FieldType = c.String(nullable: false, maxLength: 50),
                FieldTypeName = c.String(nullable: false, maxLength: 500),
                FieldGroup = c.String(maxLength: 50),
                FiledNullable = c.Boolean(),
                FiledIsSystem = c.Boolean(),
                FieldIsKey = c.Boolean(),
                MaxLength = c.Int(),
                MinLength = c.Int(),
                MaxValue = c.Int(),
                MinValue = c.Int(),
                FieldLabel_English = c.String(maxLength: 200),
                FieldDefDb = c.String(maxLength: 255),
                FieldDbName = c.String(maxLength: 255),
                FieldMapTable = c.String(maxLength: 255),
                FieldMapTableKey = c.String(maxLength: 255),
                FieldMapTableKeyDisplay = c.String(maxLength: 255),
                FieldLookupType = c.String(maxLength: 255),
                FieldCusstomType = c.String(maxLength: 255),
                DefaultValueLastTransaction = c.Boolean(),
            })
            .PrimaryKey(t => t.Id)
            .ForeignKey("dbo.DbEntities", t => t.DbEntityId, cascadeDelete: true)
            .Index(t => t.DbEntityId);
        
        CreateTable(
            "dbo.DesignForm",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                UId = c.Int(nullable: false),
                RecVersion = c.Int(),
                CUID = c.Int(),
                CDateTIme = c.DateTime(),
                MUID = c.Int(),
                MDateTIme = c.DateTime(),
                Active = c.Boolean(),
                FormCode = c.String(nullable: false, maxLength: 100),
                FormName = c.String(nullable: false, maxLength: 150),
                FormDescription = c.String(maxLength: 500),
                FormGroup = c.String(maxLength: 50),
                FormGuide = c.String(),
            })
            .PrimaryKey(t => t.Id);
        
        CreateTable(
            "dbo.DesignFormControl",
            c => new
            {
                UId = c.Int(nullable: false, identity: true),
                FormId = c.Int(nullable: false),
                RecVersion = c.Int(),
                CUID = c.Int(),
                CDateTIme = c.DateTime(),
                MUID = c.Int(),
                MDateTIme = c.DateTime(),
                Active = c.Boolean(),
                FormControlTable = c.String(nullable: false),
                entityCode = c.String(nullable: false),
                FormControlTableName = c.String(),
                FormContolTableRelatedType = c.String(),
                FormContolTableRelatedTypeName = c.String(),
                FormControlLabelText = c.String(nullable: false, maxLength: 200),
                FormControlLabelTextRegional = c.String(maxLength: 200),
                FormControlFieldWidth = c.Int(),
                FormControlDirection = c.String(maxLength: 50),
                DisplayOrder = c.Int(),
                DefaultValue = c.String(maxLength: 200),
                FilterExpresion = c.String(maxLength: 200),
                IsReadonly = c.Boolean(),
                IsHidden = c.Boolean(),
                MandotryLevel = c.String(maxLength: 50),
                ValidationExpression = c.String(maxLength: 200),
                ValidationErrorMessage = c.String(maxLength: 500),
                ValidationErrorMessageRegional = c.String(maxLength: 500),
                UIControlType = c.String(nullable: false, maxLength: 50),
                UIControlSettings = c.String(nullable: false, maxLength: 500),
                UITabStrip = c.String(maxLength: 255),
                UITabParentStrip = c.String(maxLength: 255),
                UIControlFile = c.String(maxLength: 255),
                UIGroup = c.String(maxLength: 50),
                UIScript = c.String(),
                UINotificationScript = c.String(),
                UIIsSystem = c.Boolean(),
            })
            .PrimaryKey(t => t.UId)
            .ForeignKey("dbo.DesignForm", t => t.FormId, cascadeDelete: true)
            .Index(t => t.FormId);
        
        CreateTable(
            "dbo.Trans",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                UId = c.Int(nullable: false),
                RecVersion = c.Int(),
                CUID = c.Int(),
                CDateTIme = c.DateTime(),
                MUID = c.Int(),
                MDateTIme = c.DateTime(),
                Active = c.Boolean(),
                TransCode = c.String(nullable: false, maxLength: 50),
                TransName = c.String(nullable: false, maxLength: 50),
                TransDescription = c.String(maxLength: 500),
                TransGroup = c.String(maxLength: 100),
                TransClientCode = c.String(nullable: false, maxLength: 50),
                TransClientServer = c.String(nullable: false),
                TransClientDatabase = c.String(nullable: false, maxLength: 50),
                TransClientAccessKey = c.String(maxLength: 200),
                TransClientMode = c.String(nullable: false, maxLength: 50),
                TransClusterServerMode = c.String(nullable: false, maxLength: 50),
                TransClusterMode = c.String(nullable: false, maxLength: 50),
                TransWorkFlowMode = c.String(nullable: false, maxLength: 50),
                TransWorkFlowCode = c.String(maxLength: 50),
                TransLockMode = c.String(nullable: false, maxLength: 50),
                TransEncryptRecord = c.Boolean(),
                TransEncryptionKey = c.String(maxLength: 500),
                ModuleId = c.Int(),
                InputFormId = c.Int(),
                ListFormId = c.Int(),
                TransMenuPath = c.String(maxLength: 255),
                TransParent = c.Int(),
                DataEntitySchema = c.String(),
                DataEntityIndex = c.String(),
                DataEntityIndexControl = c.String(),
                TransRoles = c.String(maxLength: 255),
                DependentTrans = c.String(),
                Children = c.String(),
                TransUserName = c.String(nullable: false, maxLength: 50),
                TransPassword = c.String(nullable: false, maxLength: 50),
                TransIsSystem = c.Boolean(),
                TransIsArchive = c.Boolean(),
                IsSyncRequired = c.Boolean(),
            })
            .PrimaryKey(t => t.Id);
        
        CreateTable(
            "dbo.TransGridView",
            c => new
            {
                Id = c.Int(nullable: false, identity: true),
                UId = c.Int(nullable: false),
                RecVersion = c.Int(),
                CUID = c.Int(),
                CDateTIme = c.DateTime(),
                MUID = c.Int(),
                MDateTIme = c.DateTime(),
                Active = c.Boolean(),
                TransId = c.Int(nullable: false),
                Name = c.String(maxLength: 50),
                FieldDefinition = c.String(),
                PageSize = c.Int(),
                IsHeaderVisible = c.Boolean(),
                IsFooterVisible = c.Boolean(),
                IsRowGrouping = c.Boolean(),
                GroupRowField = c.String(maxLength: 50),
                IsRowSelectable = c.Boolean(),
                IsPagginable = c.Boolean(),
                IsAutoGenerateControl = c.Boolean(),
                IsShowButton = c.Boolean(),
                IsSlectionButton = c.Boolean(),
                ButtonPosition = c.Int(),
                ButtonSelectionMode = c.Boolean(),
                ShowModalTitle = c.String(maxLength: 100),
                ShowModalTitleRegional = c.String(maxLength: 100),
                FilterExpression = c.String(maxLength: 100),
                IsDrillAble = c.Boolean(),
                IsDetailAble = c.Boolean(),
                ShowOtherTrans = c.String(),
                ShowOtherTransColumns = c.String(),
                OtherTransInputColumn = c.String(),
                ScriptScriptExtend = c.String(maxLength: 4000),
            })
            .PrimaryKey(t => t.Id)
            .ForeignKey("dbo.Trans", t => t.TransId, cascadeDelete: true)
            .Index(t => t.TransId);
    }
    
    public override void Down()
    {
        DropForeignKey("dbo.TransGridView", "TransId", "dbo.Trans");
        DropForeignKey("dbo.DesignFormControl", "FormId", "dbo.DesignForm");
        DropForeignKey("dbo.DbEntityDefinition", "DbEntityId", "dbo.DbEntities");
        DropForeignKey("dbo.AppSettingsItem", "AppSettings_Id", "dbo.AppSettings");
        DropIndex("dbo.TransGridView", new[] { "TransId" });
        DropIndex("dbo.DesignFormControl", new[] { "FormId" });
        DropIndex("dbo.DbEntityDefinition", new[] { "DbEntityId" });
        DropIndex("dbo.AppSettingsItem", new[] { "AppSettings_Id" });
        DropTable("dbo.TransGridView");
        DropTable("dbo.Trans");
        DropTable("dbo.DesignFormControl");
        DropTable("dbo.DesignForm");
        DropTable("dbo.DbEntityDefinition");
        DropTable("dbo.DbEntities");
        DropTable("dbo.AppSettingsItem");
        DropTable("dbo.AppSettings");
    }
}
