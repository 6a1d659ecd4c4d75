using System;

namespace Lansaren.WorldModeler
{
    /// <summary>
    /// Holds the code constants, the message table they index into, and helpers to throw an
    /// exception tagged with a code and to read the code back. A code's numeric part is its
    /// position in m_ErrorMessages, so the table must stay in the same order as the constants. A
    /// new code must be appended as the next number, with its message added at the same position.
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// This is not a numbered code and has no entry in the message table. GetErrorMessage
        /// returns it unchanged.
        /// </summary>
        public const string Success = "Success";
        /// <summary>
        /// WM000000 is index 0 in m_ErrorMessages. Each later code's number is its index in that
        /// table.
        /// </summary>
        public const string WM000000 = "WM000000"; // General Error
        public const string WM000001 = "WM000001"; // Authentication Failure
        public const string WM000002 = "WM000002"; // Authorization Failure
        /// <summary>
        /// This is an alias with the same value as WM000002, so both resolve to the same message
        /// and compare equal as codes.
        /// </summary>
        public const string AuthorizationFailure = "WM000002"; // Authorization Failure
        public const string WM000003 = "WM000003"; // Authorization Failure
        public const string WM000004 = "WM000004"; // Model Load Failure
        public const string WM000005 = "WM000005"; // Invalid Model Token
        public const string WM000006 = "WM000006"; // Error Retrieving Requested Data
        public const string WM000007 = "WM000007"; // Model Element Not Found
        public const string WM000008 = "WM000008"; // Invalid Type Argument
        public const string WM000009 = "WM000009"; // Property Not Found
        public const string WM000010 = "WM000010"; // Invalid Property For Element Type
        public const string WM000011 = "WM000011"; // Invalid List (missing values)
        public const string WM000012 = "WM000012"; // Invalid Value In List
        public const string WM000013 = "WM000013"; // Mismatch Between Value Type and Data Binding
        public const string WM000014 = "WM000014"; // Invalid Message Name (from WorldModel)
        public const string WM000015 = "WM000015"; // Null Argument
        public const string WM000016 = "WM000016"; // Null Model Token
        public const string WM000017 = "WM000017"; // Null Update Journal
        public const string WM000018 = "WM000018"; // Invalid Attributes (for creating entity instance)
        public const string WM000019 = "WM000019"; // Invalid Attributes (for updating entity instance)
        public const string WM000020 = "WM000020"; // Invalid Format Specifier
        public const string WM000021 = "WM000021"; // Invalid JSON Type
        public const string WM000022 = "WM000022"; // Invalid Entity Instance Structure
        public const string WM000023 = "WM000023"; // Invalid Entity Instance Attributes
        public const string WM000024 = "WM000024"; // Local Execution Engine not accessible
        public const string WM000025 = "WM000025"; // No Session Present
        public const string WM000026 = "WM000026"; // No default WM Services Client specified in configuration file
        public const string WM000027 = "WM000027"; // No service client found for
        public const string WM000028 = "WM000028"; // Invalid Application metamodel
        public const string WM000029 = "WM000029"; // Invalid Connection Type
        public const string WM000030 = "WM000030"; // Invalid Connection Type
        public const string WM000031 = "WM000031"; // Invalid Name
        public const string WM000032 = "WM000032"; // Invalid Data Exchange
        public const string WM000033 = "WM000033"; // Session Key exists (Internal WM Bug)
        public const string WM000034 = "WM000034"; // Element with that name already exists
        public const string WM000035 = "WM000035"; // Element with specified name not a child of this Element
        public const string WM000036 = "WM000036"; // Element not in parents Child list
        public const string WM000037 = "WM000037"; // Cannot Add Element
        public const string WM000038 = "WM000038"; // Invalid Object Declaration
        public const string WM000039 = "WM000039"; // Invalid Element Declaration
        public const string WM000040 = "WM000040"; // Element Name is Null
        public const string WM000041 = "WM000041"; // Invalid Element Name
        public const string WM000042 = "WM000042"; // Invalid Element Name
        public const string WM000043 = "WM000043"; // Event Entity Attributes do not Match
        public const string WM000044 = "WM000044"; // Internal Error, Handler to Event Compatibility
        public const string WM000045 = "WM000045"; // Model Identifier Cannot be Null
        public const string WM000046 = "WM000046"; // Element Type Cannot be Null
        public const string WM000047 = "WM000047"; // Unrecognized Element Type Identifier
        public const string WM000048 = "WM000048"; // Connection String Not Set in Data Source
        public const string WM000049 = "WM000049"; // Invalid Transaction
        public const string WM000050 = "WM000050"; // Invalid FunctionalElement.Execute()
        public const string WM000051 = "WM000051"; // No Compiled Method
        public const string WM000052 = "WM000052"; // No Evaluator Object
        public const string WM000053 = "WM000053"; // Invalid ParameterizedElement.Parameters()
        public const string WM000054 = "WM000054"; // Invalid Argument in FunctionalElement.Evaluate()
        public const string WM000055 = "WM000055"; // Invalid ParameterizedElement.Execute()
        public const string WM000056 = "WM000056"; // Invalid Argument. Must be DataTable.
        public const string WM000057 = "WM000057"; // TableName must not be null
        public const string WM000058 = "WM000058"; // Invalid Data Source Type
        public const string WM000059 = "WM000059"; // Null DataQuery passed to SQLDataSource.Read()
        public const string WM000060 = "WM000060"; // DataQuery has no Query Text
        /// <summary>
        /// The message at this index takes two arguments. The second is placed directly after the
        /// repository name, so callers pass an empty string when there is nothing to add.
        /// </summary>
        public const string WM000061 = "WM000061"; // Repository named {0} not found
        public const string WM000062 = "WM000062"; // Invalid Argument Type. 
        public const string WM000063 = "WM000063"; // Cannot convert DataTable to SQL Type creation string.
        public const string WM000064 = "WM000064"; // Data Type conversion error
        public const string WM000065 = "WM000065"; // Application Framework model not found
        public const string WM000066 = "WM000066"; // UUID cannot be null
        public const string WM000067 = "WM000067"; // DataSet in Model.Restore() does not contain a MODEL table. Unable to restore model.
        public const string WM000068 = "WM000068"; // 'MODEL' table in Model.Restore() has more than one row.
        public const string WM000069 = "WM000069"; // DataSet in Model.Restore() does not contain a MODEL_ELEMENTS table. Unable to restore model.
        public const string WM000070 = "WM000070"; // Element Type is Null
        public const string WM000071 = "WM000071"; // Invalid element type {0} for element with ID = {1}
        public const string WM000072 = "WM000072"; // Cannot retrieve model... token does not exist in session
        public const string WM000073 = "WM000073"; // Fully Qualified Name cannot be null
        public const string WM000074 = "WM000074"; // Requested Fully Qualified Name is not a child of requeted model element.
        public const string WM000075 = "WM000075"; // Invalid format specifier (depricated?)
        public const string WM000076 = "WM000076"; // Cannot Run Execute Because DataQuery is not Bound to a DataSource
        public const string WM000077 = "WM000077"; // Model Element ID cannot be null
        public const string WM000078 = "WM000078"; // ModelElementTester delegate cannot be null
        public const string WM000079 = "WM000079"; // DataSet in Model.Restore() does not contain a DEPENDENCIES table. Unable to restore model.
        public const string WM000080 = "WM000080"; // Model Reference cannot be null
        public const string WM000081 = "WM000081"; // Source model element is null
        public const string WM000082 = "WM000082"; // Target model element is null
        public const string WM000083 = "WM000083"; // Dependency type is null
        public const string WM000084 = "WM000084"; // Incorrect source and/or target type for dependency
        public const string WM000085 = "WM000085"; // Invalid dependency type
        public const string WM000086 = "WM000086"; // No Client Session
        public const string WM000087 = "WM000087"; // No Application Session
        public const string WM000088 = "WM000088"; // Value is null 
        public const string WM000089 = "WM000089"; // Cannot Convert Value to Type
        public const string WM000090 = "WM000090"; // FullyQualifiedName not recognized
        public const string WM000091 = "WM000091"; // Cannot Create Table From JSON
        public const string WM000092 = "WM000092"; // Internal error: Null DataWriter passed to SQLDataSource.Write() instance
        public const string WM000093 = "WM000093"; // Internal error: Null DataTable in DataWriter passed to SQLDataSource.Write()
        public const string WM000094 = "WM000094"; // TypeKey cannot be null
        public const string WM000095 = "WM000095"; // Creator delegate cannot be null
        public const string WM000096 = "WM000096"; // Type identified by TypeKey has already been registered
        public const string WM000097 = "WM000097"; // TypeKey cannot be null        
        public const string WM000098 = "WM000098"; // Type identified by TypeKey not registered
        /// <summary>
        /// This is the highest defined code. Its index, 99, is the last valid position in
        /// m_ErrorMessages, which holds 100 entries.
        /// </summary>
        public const string WM000099 = "WM000099"; // Unimplemented Authenticate() method in client object        

        /// <summary>
        /// Maps a code such as "WM000042" to its message by using the numeric part as an index into
        /// m_ErrorMessages. It never returns null: unknown codes get a descriptive fallback string
        /// instead.
        /// </summary>
        public static string GetErrorMessage(string code)
        {
            #region precondition
            // Success has no entry in m_ErrorMessages, so it is handled first and returns its own
            // text rather than a message.
            if (code == Success)
                return Success;
            #endregion

            // Starts at -1 so the value stays out of range if TryParse fails. The range check on
            // the next line is what rejects it.
            int errorNumber = -1;
            // The first two characters are skipped without checking that they are "WM", so any
            // two-character prefix with a valid number resolves. For example, "WM000042" gives
            // "000042", which parses to 42 (leading zeros are allowed) and returns
            // m_ErrorMessages[42]. The Length > 2 test keeps Substring(2) from throwing on
            // one-character codes. A negative number such as "WM-1" parses to -1 and is rejected
            // by the >= 0 test. Numbers past the last entry, such as "WM000100", also fall through
            // to the fallback.
            if (code != null && code.Length > 2 && int.TryParse(code.Substring(2), out errorNumber) &&
                errorNumber >= 0 && errorNumber < m_ErrorMessages.Length)
                return m_ErrorMessages[errorNumber];

            // The code is quoted in the text so callers can see exactly what failed to match. A
            // null code is shown as <null>.
            return "No error message found for specified code value: \"" + (null == code ? "<null>" : code) + "\"";
        }

        /// <summary> 
        /// This function throws a runtime exception with the supplied message, or with the message appropriate to the errCode
        /// when no message is supplied.
        /// </summary>
        public static void ThrowException(string errCode, object[] args = null, Exception innerEx = null, string message = null)
        {
            // Any message passed in is replaced here. With a null or empty code, the supplied
            // message and the code lookup are both ignored, but an exception is still thrown.
            if (string.IsNullOrEmpty(errCode))
                message = "ThrowException failed because the supplied error code is null or empty.";
            else
                message = "(Error Code " + errCode + ") " + ((message != null) ? message : GetErrorMessage(errCode));

            // The whole message, including a caller-supplied one, is used as a String.Format
            // pattern. args must therefore cover every placeholder the message uses, such as {0}
            // and {1}, or String.Format throws a FormatException instead of the intended error.
            // Literal braces in a supplied message must be doubled. For example,
            // ThrowException("WM000068", new object[] { 3 }) gives "ERROR: (Error Code WM000068)
            // 'MODEL' table in Model.Restore() has 3 rows. Table must contain exactly 1 row.
            // Unable to restore model." A null args becomes an empty array, so messages without
            // placeholders need no arguments.
            Exception ex = new Exception(String.Format("ERROR: " + message, args ?? new Object[0]), innerEx);
            // The thrown type is always plain System.Exception, so callers tell errors apart by
            // this Data entry rather than by exception type. The key must match the one read in
            // GetCodeFromException.
            ex.Data.Add("WM.ErrorCode", errCode);
            // The method never returns normally on any path.
            throw ex;
        }

        /// <summary>
        /// This function returns the error code stored in the exception's Data, or null if there is none.
        /// </summary>
        public static string GetCodeFromException(Exception ex)
        {
            #region precondition
            // A null exception is treated as carrying no code rather than as an error.
            if (null == ex)
                return null;
            #endregion
            // Only this exception's own Data is checked, not InnerException. A coded exception
            // wrapped by other code will therefore report null here unless the caller walks the
            // inner chain.
            if (ex.Data.Contains("WM.ErrorCode"))
            {
                // The value is stored as a string by ThrowException, but ToString is used so that
                // other code putting a non-string under the same key still yields text.
                object val = ex.Data["WM.ErrorCode"];
                // A stored null value is reported the same way as a missing key.
                if (val != null)
                    return val.ToString();
            }
            return null;
        }

        #region Constants

        // The error messages below must stay in synch with the errors defined in the Error Code constants above.
        private static readonly string[] m_ErrorMessages = new string[] 
        {
            // WM000000
            "Unspecified error occurred. See the Message property for further information.",
            // WM000001
            "Authentication error. The supplied user and/or password could not be used to create a session.",
            // WM000002
            "Authorization error.  The current user is not authorized to call this function.",
            // WM000003
            "Authorization error.  The authorization token passed to this service call is null or invalid.",
            // WM000004
            "Error loading model. The model with the specified file name could not be opened.",
            // WM000005
            "Error accessing model. The supplied model token does not correspond to a currently loaded model.",
            // WM000006
            "Error retrieving requested information from model.",
            // WM000007
            "The elment with the requested fully qualified name was not found in the model.",
            // WM000008
            "The requested type was not recognized. Supported types are Package, EntityDefinition, AttributeDefinition, and Formula.",
            // WM000009
            "The specified element does not have the requested property.",
            // WM000010
            "The specified element does not have the requested property.",
            // WM000011
            "The specified list of values is null.",
            // WM000012
            "The specified list contains an invalid entry.",
            // WM000013
            "A value was supplied that is not compatible with the specified Attribute's data binding.",
            // WM000014
            "The message name is invalid.",
            // WM000015
            "A mandatory argument required by the service was not specified.",
            // WM000016
            "A null model token was specified. Ensure a valid session has been established and the requested model has been loaded.",
            // WM000017
            "Null update journal is not allowed.",
            // WM000018
            "One or more attribue values were not valid for creating an entity of this type.",
            // WM000019
            "One or more attribue values were not valid when updating an entity of this type.",
            // WM000020
            "The format specifier for the model data is not valid.",
            // WM000021
            "An unrecognized JSON type was found while trying to write model data.",
            // WM000022
            "The structure of the entity instance data is incorrect while trying to write model data.",
            // WM000023
            "The attributes of the current entity instance are not formatted correctly while trying to write model data.",
            // WM000024
            "Could not get a reference to the Execution Engine associated with the specified model",
            // WM000025
            "Cannot create a World Modeler Services client without a valid ClientSession object.",
            // WM000026
            "No default WM Services Client was specified in the application configuration.  Key \"DefaultClientProtocol\" should be set to \"REST\" or \"SOAP\" but is missing.",
            // WM000027
            "No service client wrapper was created while a new session was being established.",
            // WM000028
            "Name of Application Schema has not been configured. Please set \"Metamodel\" key in the settings section of the application config.",
            // WM000029
            "Data Source Type was not recognized.",
            // WM000030
            "No Data Source Type was specified.",
            // WM000031
            "Session variable name cannot be null or empty.",
            // WM000032
            "Internal error: Session Variable Dictionary has not been created",
            // WM000033
            "Internal error: Cannot open a new Server Session because the supplied session Key is already in use.",
            // WM000034
            "An element with that name already exists.  Please choose a different name.",
            // WM000035
            "The ModelElement does not have a child element with the specified name.",
            // WM000036
            "Internal error: This element is not in its Parent element's child list.",
            // WM000037
            "Internal error: Cannot add null ModelElement to the model.",
            // WM000038
            "Internal error: Only a FieldDeclaration can be a child of an ObjectDeclaration.",
            // WM000039
            "Internal error: Only a FieldDeclaration can be a child of a FunctionalElemet.",
            // WM000040
            "Element name cannot be null or empty.",
            // WM000041
            "Invalid element name. Element names can only contain letters, numbers, the underscore character, and must begin with a number.",
            // WM000042
            "Model Element cannot begin with a number.",
            // WM000043
            "A Function cannot handle an Event unless the parameters it declares are the same as those declared for the Event.",
            // WM000044
            "Internal Error: A null ParameterizedElement reference was passed to CheckCompatibleParameters()",
            // WM000045
            "Cannot pass a null model identifier to a Model Provider.",
            // WM000046
            "Cannot pass a null element type identifier to a ModelElement.Create().",
            // WM000047
            "Unrecognized element type identifier passed to ModelElement.Create().",
            // WM000048
            "Connection string not set in Data Source. Cannot open connection.",
            // WM000049
            "Transaction token is not valid.",
            // WM000050
            "Internal error: FunctionalElement.Execute() cannot be called directly. It must be called from a child class.",
            // WM000051
            "Internal error: Cannot excecute functional element '{0}' because no compiled method referece exists ",
            // WM000052
            "Internal error: Cannot excecute functional element '{0}' because no evaluator object referece exists ",
            // WM000053
            "Internal error: ParameterizedElement.Parameters cannot be called directly. It must be called from a child class.",
            // WM000054
            "Internal error: Argument list of type '{0}' passed to FunctionalElement.Evaluate().  Type of args list must be one of: array, Dictionary<string, object> or DataTable.",
            // WM000055
            "Internal error: ParameterizedElement.Execute cannot be called directly. It must be called from a child class.",
            // WM000056
            "Internal error: Argument to DataWriter.Execute must be a DataTable.",
            // WM000057
            "Internal error: TableName must not be null when inserting data into data source.",
            // WM000058
            "Internal error: Invalid data source type '{0}' requested in DataSourceFactory.Create().",
            // WM000059
            "Internal error: Null DataQuery passed to SQLDataSource.Read() instance '{0}'",
            // WM000060
            "Internal error: DataQuery with no query text passed to SQLDataSource.Read() instance '{0}'",
            // WM000061
            "Repository named '{0}' not found{1}.",
            // WM000062
            "DataQuery.Execute argument must be either of type Dictionary<string,object> or a JSON string. Got type '{0}' for DataQuery instance named '{1}'",
            // WM000063
            "DataTable reference cannot be null in SqlServerDataSource.GetCreateSQL().",
            // WM000064
            "Data type '{0}' cannot be converted to a native SQL type.",
            // WM000065
            "Application Framework model '{0}' not found in repository '{1}'.",
            // WM000066
            "Internal Error: Null modelID not permitted in ServerSession.LoadModel().",
            // WM000067
            "DataSet in Model.Restore() does not contain a MODEL table. Unable to restore model.",
            // WM000068
            "'MODEL' table in Model.Restore() has {0} rows. Table must contain exactly 1 row. Unable to restore model.",
            // WM000069
            "DataSet in Model.Restore() does not contain a MODEL_ELEMENTS table. Unable to restore model.",
            // WM000070
            "Model Restore record with ID='{0}' has a null 'ELEMTYPE' value.  This element cannot be restored.",
            // WM000071
            "Invalid element type '{0}' for element with ID = '{1}' encountered in Model Restore.",
            // WM000072
            "Cannot retrieve the model with the requested token, because the model token '{0}' does not exist in session '{1}'.",
            // WM000073
            "Fully Qualified Name cannot be null in ModelElement.GetElement().",
            // WM000074
            "Requested Fully Qualified Name '{0}' is not a child of model element '{1}' in GetElement().",
            // WM000075
            "Format specifier '{0}' not valid in {1}",
            // WM000076
            "Cannot run Execute() in DataQuery '{0}' because DataQuery is not bound to a DataSourceElement.",
            // WM000077
            "Model Element ID cannot be null in {0}",
            // WM000078
            "ModelElementTester delegate cannot be null in {0}",
            // WM000079
            "DataSet in Model.Restore() does not contain a DEPENDENCIES table. Unable to restore model.",
            // WM000080
            "Model reference cannot be null in Model.AddDependencies().",
            // WM000081
            "Source model element is null in {0}.",
            // WM000082
            "Target model element is null in {0}.",
            // WM000083
            "Dependency type is null in {0}.",
            // WM000084
            "Wrong source and/or target data types for dependency type '{0}'.  Expected {1}, and got source: '{2}' and target: '{3}'.",
            // WM000085
            "Invalid dependency type '{0}' in {1}",
            // WM000086
            "No client session",
            // WM000087
            "No curren Application Session",
            // WM000088
            "Null value cannot be converted to a non-nullable type in {0}",
            // WM000089
            "Value {0} cannot be converted to type {1} in {2}",
            // WM000090
            "FullyQualifiedName '{0}' is not recognized in {1}",
            // WM000091
            "Cannot create table from JSON: '{0}'",
            // WM000092
            "Internal error: Null DataWriter passed to SQLDataSource.Write() instance '{0}'",
            // WM000093
            "Internal error: Null DataTable in DataWriter '{0}' passed to SQLDataSource.Write() instance '{1}'",
            // WM000094
            "TypeKey cannot be null registering WMServices Client type in WMServicesClientFactory.RegisterType().",
            // WM000095
            "Creator delegate be null registering WMServices Client type in WMServicesClientFactory.RegisterType().",
            // WM000096
            "TypeKey '{0}' already registered in WMServicesClientFactory.RegisterType().",
            // WM000097
            "TypeKey cannot be null in WMServicesClientFactory.Create()",
            // WM000098
            "TypeKey '{0}' has not been registered in WMServicesClientFactory.Create().  Please call WMServicesClientFactory.Register()",
            // WM000099
            "Class '{0}' has not implemented the Authenticate() method.  All classes that derive from WMServiceClientBase must implement Authenticate()."
        };

        #endregion
    }
}
