/*
 * Builds and throws a plain Exception with a formatted message for common failure cases; every
 * method throws unconditionally, so none returns normally.
 */
using System;
using System.Net.Mime;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
namespace WelteNo
{
  public static class CommonExceptions
  {
    /// <summary>
    /// Example: IncorrectParameterException("Title") throws "Incorrect parameter: Title is NULL or
    /// Empty".
    /// </summary>
    public static void IncorrectParameterException(string param)
    {
      throw new Exception("Incorrect parameter: " + param + " is NULL or Empty");
    }
    public static void NotFound(string name, string url)
    {
      throw new Exception(name + " at " + url + " url was not found");
    }
    public static void AlreadyExists(string name, string location)
    {
      throw new Exception(name + " " + location + " already exists.");
    }
    public static void CouldNot(string action, string name, string url)
    {
      throw new Exception("Could not " + action + " " + name + " at url: " + url);
    }
  }
}
