// The token kinds the workbook JSON readers compare against are Newtonsoft.Json's, under the names
// each version of the readers uses (JsonTokenType, JsonToken2, JsonTokenKind); the part readers'
// JsonReader (JsonTokenStream in the chart model reader) is Newtonsoft.Json's reader, and the
// converters' JsonWriter its writer.
global using JsonTokenType = Newtonsoft.Json.JsonToken;
global using JsonToken2 = Newtonsoft.Json.JsonToken;
global using JsonTokenKind = Newtonsoft.Json.JsonToken;
global using JsonReader = Newtonsoft.Json.JsonReader;
global using JsonTokenStream = Newtonsoft.Json.JsonReader;
global using JsonWriter = Newtonsoft.Json.JsonWriter;
