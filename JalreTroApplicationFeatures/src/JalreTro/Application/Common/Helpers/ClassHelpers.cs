/*
 * Holds shared application helpers: small data-carrier classes, an equality comparer that compares
 * objects by a projected key, a validator that runs named async checks and looks up configuration
 * rows through the database context, and static helpers for encryption, Base64 and SHA-256. The
 * comparer factories only build comparer instances, while ValidatorHelper reads through its
 * injected IApplicationDbContext. The encryption helpers keep no state, so text encrypted with one
 * DataSecurityMethod can be decrypted only by passing that same method to DecryptData.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using EncryptionMethod = JalreTro.Application.Common.Services.EncryptionMethod;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Common.Helpers;

public class UserObject
{
    public string Name { get; set; }
    public string UserName { get; set; }
    public string PasswordHash { get; set; }
}

public class CompanyEmailSettings
{
    public string AcCompanyEmailSettingID { get; set; }
    public string AcCompanyEmailSettingDesc { get; set; }
    public string AcCompanyID { get; set; }
    public string CompanyEmailAddress { get; set; }
    public string CompanyEmailName { get; set; }
    public string OutgoingMailServerSMTP { get; set; }
    public int OutgoingMailServerPort { get; set; }
    public int MailServerTimeout { get; set; }
    /// <summary>
    /// The flags in this class (authentication, remember-password, SSL, active) are strings rather
    /// than bools, so callers must compare their text.
    /// </summary>
    public string IsEnableAuthentication { get; set; }
    public string LoginUserName { get; set; }
    public string LoginPassword { get; set; }
    public string IsRememberPassword { get; set; }
    public string IsEnableSSL { get; set; }
    public string IsActive { get; set; }
}

public class SupplierInfo
{
    public string SupplierID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; }
    public string TermID { get; set; }
}

public class ResultString
{
    public bool Success { get; set; }
    public string Result { get; set; }
    public string Result2 { get; set; }
}

public class SQLValidationResult
{
    public int ValidationID { get; set; }
    public string ValidationMessage { get; set; }
    public bool IsValid { get; set; }
}


public static class ProjectionEqualityComparer
{
    public static ProjectionEqualityComparer<TSource, TKey> Create<TSource, TKey>(System.Func<TSource, TKey> projection)
    {
        return new ProjectionEqualityComparer<TSource, TKey>(projection);
    }

    /// <summary>
    /// The ignored argument lets the compiler infer TSource from an existing value, which helps
    /// when the type can't be named, as with anonymous types.
    /// </summary>
    public static ProjectionEqualityComparer<TSource, TKey> Create<TSource, TKey>(TSource ignored,
       System.Func<TSource, TKey> projection)
    {
        return new ProjectionEqualityComparer<TSource, TKey>(projection);
    }
}

/// <summary>
/// Fixing TSource on the class leaves only TKey to be inferred from the lambda.
/// </summary>
public static class ProjectionEqualityComparer<TSource>
{
    public static ProjectionEqualityComparer<TSource, TKey> Create<TKey>(System.Func<TSource, TKey> projection)
    {
        return new ProjectionEqualityComparer<TSource, TKey>(projection);
    }
}

/// <summary>
/// Two objects count as equal when their projected keys are equal, so with a projection s =&gt;
/// s.SupplierID, two SupplierInfo objects with SupplierID "S1" and different rates are treated as
/// duplicates.
/// </summary>
public class ProjectionEqualityComparer<TSource, TKey> : System.Collections.Generic.IEqualityComparer<TSource>
{
    private readonly System.Func<TSource, TKey> _projection;
    private readonly System.Collections.Generic.IEqualityComparer<TKey> _comparer;

    public ProjectionEqualityComparer(System.Func<TSource, TKey> projection) : this(projection, null)
    {
    }

    public ProjectionEqualityComparer(System.Func<TSource, TKey> projection,
               System.Collections.Generic.IEqualityComparer<TKey> comparer)
    {
        // A null comparer falls back to the default equality for TKey, while a null projection is
        // rejected at construction.
        _comparer = comparer ?? System.Collections.Generic.EqualityComparer<TKey>.Default;
        _projection = projection ?? throw new System.ArgumentNullException("projection");
    }

    public bool Equals(TSource x, TSource y)
    {
        // Two nulls are equal and one null is unequal, so the projection is never called on null.
        if (x == null && y == null)
            return true;
        if (x == null || y == null)
            return false;

        return _comparer.Equals(_projection(x), _projection(y));
    }

    public int GetHashCode(TSource sourceObject)
    {
        // Null is rejected here even though Equals accepts null arguments.
        if (sourceObject == null)
        {
            throw new System.ArgumentNullException("sourceObject");
        }
        // Hashing the same projected key with the same comparer keeps equal objects on equal hash
        // codes.
        return _comparer.GetHashCode(_projection(sourceObject));
    }
}

public class ValidatorHelper
{
    private readonly IApplicationDbContext _dbContext;

    public ValidatorHelper(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Checks run one after another, each awaited before the next starts. Every check that yields
    /// false adds its key and message, so {"Name": (check returning false, "Name required")}
    /// returns {"Name": "Name required"}, and an empty result means every check passed.
    /// </summary>
    public async Task<Dictionary<string, string>> Validate(Dictionary<string, (Func<Task<bool>>, string)> validations)
    {
        Dictionary<string, string> errors = new Dictionary<string, string>();

        foreach (var validation in validations)
        {
            if (!await validation.Value.Item1.Invoke())
            {
                errors.Add(validation.Key, validation.Value.Item2);
            }
        }

        return errors;
    }

    /// <summary>
    /// Returns false when no configuration row has this ID; otherwise the row's
    /// IsUpdatedLatestVersion flag decides the result.
    /// </summary>
    public async Task<bool> ValidateApiAccessAvailability(Guid acGalsaroConfigurationID, CancellationToken cancellationToken)
    {
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations.FirstOrDefaultAsync(x => x.ID == acGalsaroConfigurationID, cancellationToken);
        if (galsaroConfig is null) return false;
        return galsaroConfig.IsUpdatedLatestVersion;
    }

    public async Task<bool> ValidateGalsaroConfigurationID(Guid galsaroConfigurationID, CancellationToken cancellationToken)
    {
        // Both sides are compared as upper-cased strings, so the ID matches regardless of letter
        // case.
        var galsaroConfigurationId = galsaroConfigurationID.ToString().ToUpper();
        if (string.IsNullOrEmpty(galsaroConfigurationId)) return false;
        // Every configuration ID is loaded into memory, and the membership test then runs on that
        // list.
        var galsaroConfigs = await _dbContext.AcGalsaroConfigurations.Select(x => x.ID.ToString().ToUpper()).ToListAsync(cancellationToken);
        return galsaroConfigs.Contains(galsaroConfigurationId);
    }

    public async Task<bool> ValidateType(int type, List<int> types, CancellationToken cancellationToken)
    {
        // Zero is rejected even when the list contains it; for example, type 3 with types [1, 3]
        // returns true.
        if (type == 0) return false;
        return types.Contains(type);
    }
}



public class EncryptionService
{
    /// <summary>
    /// The AES_Rijndael branch encrypts with a fixed key and returns Base64. Any other method uses
    /// EldeNixSecurity with its triple-DES key and IV.
    /// </summary>
    public static string EncryptData(string sData, DataSecurityMethod dataSecurityMethod)
    {
        if (dataSecurityMethod == DataSecurityMethod.AES_Rijndael)
        {
            EncryptionMethod.Symmetric aes = new EncryptionMethod.Symmetric(EncryptionMethod.Symmetric.Provider.Rijndael, true);

            EncryptionMethod.Data key = new EncryptionMethod.Data("ENCRYPTION_KEY_PLACEHOLDER");
            EncryptionMethod.Data enc = aes.Encrypt(new EncryptionMethod.Data(sData), key);
            return enc.ToBase64();
        }
        else
        {
            var sa = new EncryptionMethod.EldeNixSecurity(EncryptionMethod.EldeNixSecureKey.SmartTripleDesKey(), EncryptionMethod.EldeNixSecureKey.SmartTripleDesIV());
            return sa.Encrypt(sData);
        }
    }

    public static string DecryptData(string sEncryptData, DataSecurityMethod dataSecurityMethod)
    {
        if (dataSecurityMethod == DataSecurityMethod.AES_Rijndael)
        {
            EncryptionMethod.Symmetric aes = new EncryptionMethod.Symmetric(EncryptionMethod.Symmetric.Provider.Rijndael, true);

            EncryptionMethod.Data key = new EncryptionMethod.Data("ENCRYPTION_KEY_PLACEHOLDER");
            EncryptionMethod.Data encData = new EncryptionMethod.Data();

            // The input is read as Base64, which matches the ToBase64 output of the AES branch in
            // EncryptData.
            encData.Base64 = sEncryptData;

            EncryptionMethod.Data decData = aes.Decrypt(encData, key);
            // Trailing '\0' characters are removed so zero padding left after decryption isn't
            // returned, but a plaintext that itself ended in '\0' would lose those characters.
            return decData.ToString().TrimEnd('\0');
        }
        else
        {

            var sa = new EncryptionMethod.EldeNixSecurity(EncryptionMethod.EldeNixSecureKey.SmartTripleDesKey(), EncryptionMethod.EldeNixSecureKey.SmartTripleDesIV());
            return sa.Decrypt(sEncryptData);
        }
    }

    /// <summary>
    /// Base64 over UTF-8 bytes, so DecodeFromBase64 reverses it exactly.
    /// </summary>
    public static string EncodeToBase64(string data)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(data);
        return Convert.ToBase64String(bytes);
    }

    public static string DecodeFromBase64(string data)
    {
        // Input that isn't valid Base64 makes Convert.FromBase64String throw a FormatException.
        byte[] bytes = Convert.FromBase64String(data);
        return Encoding.UTF8.GetString(bytes);
    }

    public static string Sha256Generator(string data)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(data);
        // Hash the input using SHA-256
        byte[] hashedBytes;
        using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
        {
            hashedBytes = sha256.ComputeHash(inputBytes);
        }
        // Convert the hashed bytes to a hexadecimal string
        StringBuilder result = new StringBuilder();
        foreach (byte b in hashedBytes)
        {
            // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and the 32-byte
            // digest gives a 64-character string.
            result.Append(b.ToString("x2"));
        }
        return result.ToString();
    }
}
