using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using static ABLEWeb.Extensions.ReflectionExtension;

namespace ABLEWeb.JsonConverters
{
    /// <summary>
    /// Json converter for converting enums to and from their display names
    /// </summary>
    public class EnumJsonConverter : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert.IsEnum;
        }

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            // Builds one closed EnumJsonConverter<T> for each enum type the serializer meets.
            return (JsonConverter)Activator.CreateInstance(typeof(EnumJsonConverter<>).MakeGenericType(typeToConvert));
        }
    }

    /// <summary>
    /// <seealso cref="JsonConverter{T}"/> that specifically handles enums
    /// </summary>
    ///<typeparam name="T">Type of enum to convert</typeparam>
    public class EnumJsonConverter<T> : JsonConverter<T> where T : struct, Enum
    {
        /// <summary>
        /// Converts an enum from its display name within json
        /// </summary>
        /// <param name="reader"><see cref="Utf8JsonReader" /> containing the string of the display name to be converted</param>
        /// <param name="typeToConvert"><see cref="Type" /> of <typeparamref name="T" /></param>
        /// <param name="options">Not used; required by inherited <see cref="JsonConverter{T}" /> class</param>
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            string jsonValue = reader.GetString();

            // A JSON null yields the enum's default value rather than an error.
            if (jsonValue is null)
                return default;

            // Try converting to the enum by name, instead of the
            //  DisplayName, before getting the KVP mappings
            if (Enum.TryParse(jsonValue, out T result))
                return result;

            // Display names are consulted only after the member-name parse fails, so a member name
            // always wins over a display name that equals it.
            IDictionary<T, string> displayNameMappings = GetDisplayNameMappings();

            try
            {
                // Display-name matching ignores case; First throws InvalidOperationException when
                // nothing matches, which is rethrown as a JsonException below.
                return displayNameMappings.First(x => x.Value.Equals(jsonValue, StringComparison.OrdinalIgnoreCase)).Key;
            }
            catch (InvalidOperationException)
            {
                throw new JsonException($@"The string ""{jsonValue}"" could not be parsed to a {typeof(T).Name} value.");
            }
        }

        /// <summary>
        /// Converts an enum to its display name within json
        /// </summary>
        /// <param name="writer"><see cref="Utf8JsonWriter" /> that will have the display name written to it</param>
        /// <param name="value">Value of the <typeparamref name="T" /> to be converted</param>
        /// <param name="options">Not used; required by inherited <see cref="JsonConverter{T}" /> class</param>
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            // Finds the member by the name ToString returns; a value with no named member has no
            // match and First throws.
            MemberInfo member = GetEnumMemberInfo().First(x => x.Name == value.ToString());
            writer.WriteStringValue(member.GetDisplayName());
        }

        private IDictionary<T, string> GetDisplayNameMappings()
        {
            Dictionary<T, string> mappings = new Dictionary<T, string>();

            foreach (MemberInfo member in GetEnumMemberInfo())
            {
                string displayName = member.GetDisplayName();

                // Rejects a display name that matches, ignoring case, an earlier member's name or
                // display name, so each label maps back to exactly one value.
                if (mappings.Any(x =>
                    x.Key.ToString().Equals(displayName, StringComparison.OrdinalIgnoreCase)
                    || x.Value.Equals(displayName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new JsonException($@"""{displayName}"" is mapped to more than one {typeof(T).Name} value, or is the actual value of another {typeof(T).Name}.");
                }

                // Enum.Parse on the member name gives the value itself, so two members sharing one
                // numeric value would collide here and Add would throw.
                mappings.Add(Enum.Parse<T>(member.Name), displayName);
            }

            return mappings;
        }

        private IEnumerable<MemberInfo> GetEnumMemberInfo()
        {
            // Only the public static members of an enum type are its named values, so this returns
            // one entry per member and skips instance members such as value__.
            return typeof(T).GetMembers(BindingFlags.Public | BindingFlags.Static);
        }
    }
}
