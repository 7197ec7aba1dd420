/*
 * Plain data model of a response envelope with status, errorCode and message, whose data part
 * holds an id, an account id and a list of custom field definitions. Several fields are declared
 * as object, so what they hold at run time depends on whoever fills them in.
 */
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class CustomFieldResponse
    {
        public string status { get; set; }
        public int errorCode { get; set; }
        public string message { get; set; }
        public Data data { get; set; }

        public class CustomField
        {
            public string id { get; set; }
            public int accountId { get; set; }
            public string fieldName { get; set; }
            public string fieldType { get; set; }
            public bool isMandatory { get; set; }
            /// <summary>
            /// Declared as object, like the other loosely typed fields here, so a reader must check
            /// the runtime type before using the value.
            /// </summary>
            public object regex { get; set; }
            public object minLength { get; set; }
            public object maxLength { get; set; }
            public int fieldOrder { get; set; }
            public object fieldOptions { get; set; }
            public object sectionId { get; set; }
            public bool isSearchable { get; set; }
            public string module { get; set; }
            /// <summary>
            /// Unlike the envelope's string status, this status is a bool.
            /// </summary>
            public bool status { get; set; }
            public string created { get; set; }
            public string lastUpdated { get; set; }
            public object fieldValue { get; set; }
            public object patientId { get; set; }
        }

        public class Data
        {
            /// <summary>
            /// id and accountId are object here, while CustomField declares them as string and int.
            /// </summary>
            public object id { get; set; }
            public object accountId { get; set; }
            public List<CustomField> customFields { get; set; }
        }
    }
}
