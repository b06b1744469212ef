// The stand-in's account store (plain sign-in stand-in): accounts, their tokens and editions, kept in a JSON file under the OS temp dir.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ContentBackend;

sealed class Account
{
    public string PublicId { get; set; }
    public long ProfileId { get; set; }
    public string Email { get; set; }
    public string PasswordHash { get; set; }
    public bool Anonymous { get; set; } = true;
    public List<string> Tokens { get; set; } = [];
    public HashSet<long> Editions { get; set; } = [];
}

sealed class Accounts
{
    sealed class State
    {
        public List<Account> All { get; set; } = [];
        public HashSet<string> UsedVouchers { get; set; } = [];
    }

    readonly string _file;
    readonly State _state;

    public Accounts(string file)
    {
        _file = file;
        _state = File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file)) : new State();
    }

    public static string Hash(string password) =>
        password == null ? null : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

    static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    /// The token of "Authorization: Token <token>", or null.
    public static string Token(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Token ") ? header[6..].Trim() : null;
    }

    /// The account that the request's token belongs to, or null.
    public Account Find(HttpRequest request)
    {
        var token = Token(request);
        lock (_state) return token == null ? null : _state.All.FirstOrDefault(a => a.Tokens.Contains(token));
    }

    public Account FindByEmail(string email)
    {
        lock (_state) return _state.All.FirstOrDefault(a => !a.Anonymous && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    public Account Create(long profileId)
    {
        var account = new Account { PublicId = NewId(), ProfileId = profileId };
        lock (_state) _state.All.Add(account);
        return account;
    }

    /// A fresh token for the account; the account's older tokens stay valid (other devices).
    public string IssueToken(Account account)
    {
        var token = NewId();
        lock (_state) account.Tokens.Add(token);
        Save();
        return token;
    }

    public void Revoke(Account account, string token)
    {
        lock (_state) account.Tokens.Remove(token);
        Save();
    }

    public void Remove(Account account)
    {
        lock (_state) _state.All.Remove(account);
        Save();
    }

    /// Marks a voucher code used; false when it was used before.
    public bool UseVoucher(string code, Account account, long editionId)
    {
        lock (_state)
        {
            if (!_state.UsedVouchers.Add(code)) return false;
            account.Editions.Add(editionId);
        }
        Save();
        return true;
    }

    public void Save()
    {
        lock (_state) File.WriteAllText(_file, JsonSerializer.Serialize(_state));
    }
}
