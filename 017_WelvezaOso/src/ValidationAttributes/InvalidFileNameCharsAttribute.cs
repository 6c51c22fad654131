/*
 * Rejects a string property or field value that contains any character that
 * Path.GetInvalidFileNameChars reports for the current platform. The constructor fetches that list
 * once per attribute instance. IsValid scans for a first hit and, only after a hit, rescans to
 * gather each distinct offending character into ErrorMessage before returning false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace Welveza.Oso.ValidationAttributes
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
  public sealed class InvalidFileNameCharsAttribute : ValidationAttribute
  {
    private string _errorMesssage;
    private char[] _invalidFileNameChars;

    public InvalidFileNameCharsAttribute()
    {
      Initialize();
    }
    private void Initialize()
    {
      _invalidFileNameChars = Path.GetInvalidFileNameChars();
    }

    public override bool IsValid(object value)
    {
      // The cast throws for a non-string value; a null string is accepted as empty.
      string fileName = (string)value;
      if (fileName != null && ContainsInvalidCharacters(fileName, _invalidFileNameChars))
      {
        ICollection<char> matchedInvalidCharacters = GetInvalidCharacters(fileName, _invalidFileNameChars);
        // The HashSet drops repeats, so "a/b/c" produces a message that ends in a single "/".
        // ErrorMessage lives on the attribute instance and is overwritten on each failing call.
        ErrorMessage = "File name contains invalid character(s): " + string.Join(",", matchedInvalidCharacters);

        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Returns at the first match, so a valid name costs exactly one full pass over its characters.
    /// </summary>
    private bool ContainsInvalidCharacters(string fileName, char[] invalidCharacters)
    {
      foreach (char character in fileName)
      {
        if (invalidCharacters.Contains(character))
        {
          return true;
        }
      }

      return false;
    }

    private ICollection<char> GetInvalidCharacters(string fileName, char[] invalidCharacters)
    {
      HashSet<char> matchedInvalidCharacters = new HashSet<char>();
      foreach (char character in fileName)
      {
        if (invalidCharacters.Contains(character))
        {
          matchedInvalidCharacters.Add(character);
        }
      }

      return matchedInvalidCharacters;
    }
  }
}
