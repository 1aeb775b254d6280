/*
 * Declares COM interop bindings for a text-to-speech voice object, together with its speak-option
 * flags and a collection of voice tokens. Calls made through these interfaces are forwarded by the
 * runtime to the underlying COM object, using the marshalling and dispatch IDs given on each
 * member.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;
using System.Reflection;
using System.Resources;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace SpeechLib
{
  /// <summary>
  /// Members carry DispId values so they also match the object's late-bound dispatch entries; Speak
  /// is dispatch entry 12, while Voice, Rate and Volume reuse one ID for getter and setter.
  /// </summary>
  [ComImport()]
  [Guid("269316D8-57BD-11D2-9EEE-00C04F797396")]
  public interface ISpeechVoice
  {
    [DispId(12)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int Speak([In(), MarshalAs(UnmanagedType.BStr)] string Text, [In(), Optional, DefaultParameterValue(SpeechVoiceSpeakFlags.SVSFDefault)] SpeechVoiceSpeakFlags Flags);

    [DispId(2)]
    SpObjectToken Voice
    {
      [DispId(2)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
      [DispId(2)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: In(), MarshalAs(UnmanagedType.Interface)]
      set;
    }

    [DispId(5)]
    int Rate
    {
      [DispId(5)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      get;
      [DispId(5)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: In()]
      set;
    }

    [DispId(6)]
    int Volume
    {
      [DispId(6)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      get;
      [DispId(6)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: In()]
      set;
    }

    [DispId(17)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    ISpeechObjectTokens GetVoices([In(), Optional, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string RequiredAttributes, [In(), Optional, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string OptionalAttributes);
  }

  /// <summary>
  /// Bit flags that can be combined with OR; several names share a value, such as
  /// SVSFParseAutodetect and SVSFDefault (both 0), or SVSFNLPMask and SVSFNLPSpeakPunc (both 64).
  /// </summary>
  public enum SpeechVoiceSpeakFlags : int
  {
    SVSFDefault = 0,
    SVSFlagsAsync = 1,
    SVSFPurgeBeforeSpeak = 2,
    SVSFIsFilename = 4,
    SVSFIsXML = 8,
    SVSFIsNotXML = 16,
    SVSFPersistXML = 32,
    SVSFNLPSpeakPunc = 64,
    SVSFParseSapi = 128,
    SVSFParseSsml = 256,
    SVSFParseAutodetect = 0,
    SVSFNLPMask = 64,
    /// <summary>
    /// 384 is 128 | 256, so it isolates the two parse-mode bits.
    /// </summary>
    SVSFParseMask = 384,
    /// <summary>
    /// 511 covers every defined bit from 1 through 256.
    /// </summary>
    SVSFVoiceMask = 511,
    /// <summary>
    /// -512 is the bitwise complement of 511, so it selects every bit outside the defined flags.
    /// </summary>
    SVSFUnusedFlags = -512
  }

  [ComImport()]
  [Guid("9285B776-2E7B-4BC0-B53E-580EB6FA967F")]
  [DefaultMember("Item")]
  public interface ISpeechObjectTokens : IEnumerable
  {
    [DispId(0)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    SpObjectToken Item([In()] int Index);
  }
}
