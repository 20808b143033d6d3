namespace Alnolin.Shared;

/// <summary>The signed-in user, handed in by the host.</summary>
public interface IUserService
{
    /// <summary>The signed-in user, or null when nobody is signed in.</summary>
    GenericUser Current { get; }

    /// <summary>The clients in which the signed-in user holds the role.</summary>
    decimal[] GetRollenMandanten(Rolle.Typen typ);
}
