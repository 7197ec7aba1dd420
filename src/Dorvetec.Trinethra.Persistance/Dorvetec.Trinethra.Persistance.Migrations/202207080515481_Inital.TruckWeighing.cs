namespace Dorvetec.Trinethra.Persistance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class Inital : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "public.cab",
                c => new
                    {
                        cb_id = c.Int(nullable: false, identity: true),
                        cb_sl = c.Int(nullable: false),
                        cb_weight = c.Double(nullable: false),
                        cb_xcm = c.Double(nullable: false),
                        cb_ycm = c.Double(nullable: false),
                        cb_zcm = c.Double(nullable: false),
                        cb_height = c.Double(nullable: false),
                        cb_length = c.Double(nullable: false),
                        cb_width = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.cb_id);
            
            CreateTable(
                "public.station",
                c => new
                    {
                        sn_id = c.Int(nullable: false, identity: true),
                        sn_name = c.String(),
                        sn_code = c.String(),
                        sn_location = c.String(),
                        sn_address = c.String(),
                        sn_remarks = c.String(),
                    })
                .PrimaryKey(t => t.sn_id);
            
            CreateTable(
                "public.truck_cab",
                c => new
                    {
                        tc_id = c.Int(nullable: false, identity: true),
                        tc_tr_id = c.Int(nullable: false),
                        tc_ref_no = c.String(unicode: false),
                        tc_cb_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.tc_id);
            
            CreateTable(
                "public.detection",
                c => new
                    {
                        dt_id = c.Int(nullable: false, identity: true),
                        dt_code = c.String(maxLength: 10, unicode: false),
                        dt_class = c.Int(nullable: false),
                        dt_front = c.Boolean(nullable: false),
                        dt_rear = c.Boolean(nullable: false),
                        dt_left = c.Boolean(nullable: false),
                        dt_right = c.Boolean(nullable: false),
                        dt_top = c.Boolean(nullable: false),
                        dt_count = c.Int(nullable: false),
                        dt_active = c.Boolean(nullable: false),
                        dt_created_time = c.DateTime(nullable: false),
                        dt_updated_time = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.dt_id);
            
            CreateTable(
                "public.lane",
                c => new
                    {
                        ln_id = c.Int(nullable: false, identity: true),
                        ln_no = c.Int(nullable: false),
                        ln_name = c.String(),
                        ln_code = c.String(),
                        ln_description = c.String(),
                    })
                .PrimaryKey(t => t.ln_id);
            
            CreateTable(
                "public.truck",
                c => new
                    {
                        tr_id = c.Int(nullable: false, identity: true),
                        tr_ref_no = c.String(maxLength: 32),
                        tr_wgt_class = c.String(maxLength: 32),
                        tr_wgt_class_name = c.String(maxLength: 64),
                        tr_plate_no = c.String(maxLength: 32),
                        tr_state = c.String(maxLength: 32),
                        tr_state_name = c.String(maxLength: 64),
                        tr_serial_no = c.String(maxLength: 32),
                        tr_force = c.String(maxLength: 32),
                        tr_buffer = c.String(maxLength: 32),
                    })
                .PrimaryKey(t => t.tr_id);
            
            CreateTable(
                "public.truck_sflow",
                c => new
                    {
                        st_id = c.Int(nullable: false, identity: true),
                        st_tr_id = c.String(maxLength: 32),
                        st_tl_rp_rule = c.String(maxLength: 16),
                        st_tl_ref_no = c.String(maxLength: 32),
                        st_capture_time = c.DateTime(nullable: false),
                        st_truck_in_time = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.st_id);
        }
    }
}
