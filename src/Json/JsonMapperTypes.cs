/*
 * Types shared by a JSON mapper built on LitJson: a parse context enum, delegates that export
 * objects to a JsonWriter or convert imported values, a factory for IJsonWrapper instances, and
 * reflection metadata for one mapped member.
 */
using LitJson;
using System;

namespace Fenrivia.SmartDownloader.Json
{
    enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }

    delegate void ExporterFunc(object obj, JsonWriter writer);

    delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    internal delegate object ImporterFunc(object input);

    internal delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    delegate IJsonWrapper WrapperFactory();

    struct PropertyMetadata
    {
        public System.Reflection.MemberInfo Info;
        public bool IsField;
        public Type Type;
    }
}
