/*
 * Wraps System.Enum queries and parsing in generic and Type-based overloads. Each generic form
 * forwards to the Type form, which checks that the type is an enum and then calls Enum directly.
 * The checks only log through Unity's Debug.LogError and do not stop execution.
 */
using System;
using UnityEngine;

public static class EnumHelper
{
	/// <summary>
	/// Enum.IsDefined throws if index is neither a string nor of the enum's own or underlying type,
	/// so pass a matching value.
	/// </summary>
	public static bool IdDefined<T>(object index) where T : struct, IConvertible
	{
		return Enum.IsDefined(typeof(T), index);
	}

    public static T[] GetValues<T>() where T : struct, IConvertible
    {
        return (T[])GetValues(typeof(T));
    }

	public static Array GetValues(Type enumType)
	{
		AssertIsEnumType(enumType);
		return Enum.GetValues(enumType);
    }

    public static String[] GetNames<T>() where T : struct, IConvertible
    {
        return GetNames(typeof(T));
    }

	public static String[] GetNames(Type enumType)
	{
		AssertIsEnumType(enumType);
		return Enum.GetNames(enumType);
    }

    public static T Parse<T>(String value) where T : struct, IConvertible
    {
        return (T)Parse(typeof(T), value);
    }

    public static object Parse(Type enumType, String value)
    {
        AssertIsEnumType(enumType);
        // Null or empty input is logged here, and Enum.Parse then throws for it anyway.
        AssertIsStringNotNullAndNotEmpty(value);
        return Enum.Parse(enumType, value);
    }

    public static bool IsEnumType(Type type)
    {
        return type.IsEnum;
    }

    /// <summary>
    /// Only logs, so a non-enum type still reaches the Enum call, which then throws
    /// ArgumentException. Any callback text is appended after the message.
    /// </summary>
    public static void AssertIsEnumType(Type type, Func<String> errorMessageCallback = null)
	{
		if (!IsEnumType(type))
		{
			var errorMessage = type.Name + " must be enum" + (errorMessageCallback != null ? errorMessageCallback() : String.Empty);
			Debug.LogError(errorMessage);
		}
	}

	private static void AssertIsStringNotNullAndNotEmpty(String value, Func<String> errorMessageCallback = null)
	{
		if (String.IsNullOrEmpty(value))
		{
			var errorMessage = "Must be not null and not empty" + (errorMessageCallback != null ? errorMessageCallback() : String.Empty);
			Debug.LogError(errorMessage);
		}
	}
}
