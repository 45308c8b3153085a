using System.Collections;

/// <summary>
/// Datos del dispositivo que los menus ofrecen como valores por defecto.
/// </summary>
public static class DeviceInfo
{
	/// <summary>
	/// Las cuentas de correo registradas en el dispositivo: un reproductor de escritorio o web no tiene
	/// lista de cuentas, asi que no da ninguna.
	/// </summary>
	public static IList GetEmails()
	{
		return new ArrayList();
	}
}
