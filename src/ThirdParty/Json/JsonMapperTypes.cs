/*
 * Shared types for JSON mapping with LitJson. PropertyMetadata records a reflected member, its
 * type and whether it is a field. The delegates either convert an input into a value or write an
 * object through a JsonWriter.
 */
using LitJson;
using System;
using System.Reflection;

namespace Fenrivia.SmartDownloader.ThirdParty.Json
{
    internal struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }

    // Delegates
    internal delegate object ImporterFunc(object input);
    internal delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    internal delegate void ExporterFunc(object obj, JsonWriter writer);
    internal delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    internal delegate IJsonWrapper WrapperFactory();
}
