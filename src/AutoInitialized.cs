/*
 * Empty marker attribute that can go only on classes, such as Translator.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class AutoInitialized : Attribute
{
}
