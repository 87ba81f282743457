using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;

/// <summary>
/// Represents the activation token header value that gets attached to every outbound API request (scheduler, feeder, dynconfig).
/// </summary>
/// <remarks>
/// <p>On initial activation there is no token available as the node ID has not even been activated yet. The node will basically have to "prove it's a natural born node" by sending back the first(ish) API request
/// without the header included and the core will know that itsa legit, newly-activated node (well on top of the fact that the activation key passed in was matched to the registered synthetic node profilein the core DB).
/// Subsequently, any subsequent API calls to the core (scheduler, feeder, dynconfig) without the header included are deemed invalid and those requests will return errors. Additionally, when the activation token is in
/// the core's cache it signifies successful registration of the node in the core and that those various endpoints will start being able to serve live/dynamic data specific to this synthetic node.</p>
/// <p>There is no strict "format" on the token value AZU199458 is a bit abstract in that regard)... as long as it's valid per the HTTP header value definition rules.
/// It doesn't matter that the lowercase characters are preserved (as opposed to converting to uppercase as the policy based implementation
/// of IActivationTokenHolder does), because AWS will just treat every request header name as case-insensitive anyways until it hits the Mivoria FwSrv backend. </p>
/// </remarks>
[System.ComponentModel.TypeConverter(typeof(StringValueObjectConverter<ActivationToken>))]
public struct ActivationToken
{
    /// <summary>
    /// ToString returns this marker for Invalid, so it never returns null.
    /// </summary>
    private static readonly string InvalidString = "<ActivationToken.Invalid>";

    private string _TokenValue { get; }


    /// <summary>
    /// Only default(ActivationToken) has a null value, because the constructor rejects null and
    /// blank input. Only the default instance therefore equals Invalid.
    /// </summary>
    public static readonly ActivationToken Invalid = default(ActivationToken);

    /// <summary>
    /// Null throws ArgumentNullException. Empty or whitespace-only input throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public ActivationToken(string tokenValue)
    {
        if (tokenValue == null)
        {
            throw new ArgumentNullException(nameof(tokenValue));
        }

        if (string.IsNullOrWhiteSpace(tokenValue))
        {
            throw new ArgumentOutOfRangeException(nameof(tokenValue), "cannot be empty or all-whitespace string");
        }


        _TokenValue = tokenValue;
    }


    #region Overriden operators
    public override bool Equals(object obj)
    {
        bool isEqual = ((obj is ActivationToken) && (this == (ActivationToken)obj)) ? true : false;

        return isEqual;
    }

    public override string ToString()
    {
        return this != Invalid ? _TokenValue : InvalidString;
    }

    public override int GetHashCode()
    {
        // Uses the same ordinal ignore-case comparer as ==, so tokens that compare equal hash
        // alike. Invalid hashes to 0.
        return _TokenValue == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_TokenValue);
    }
    #endregion

    #region Overloaded operators
    /// <summary>
    /// The comparison is ordinal and ignores case, so "abc" equals "ABC".
    /// </summary>
    public static bool operator ==(ActivationToken lhs, ActivationToken rhs)
    {
        return string.Equals(lhs._TokenValue, rhs._TokenValue, StringComparison.OrdinalIgnoreCase);
    }

    public static bool operator !=(ActivationToken lhs, ActivationToken rhs)
    {
        return !(lhs == rhs);
    }
    #endregion

    #region Explicit conversions
    /// <summary>
    /// Invalid converts to string.Empty, whereas ToString gives the marker text.
    /// </summary>
    public static explicit operator string(ActivationToken activationToken)
    {
        return activationToken != Invalid ? activationToken.ToString() : string.Empty;
    }

    #endregion

}
