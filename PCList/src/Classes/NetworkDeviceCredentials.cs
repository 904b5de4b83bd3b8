/*
 * Holds one stored set of network credentials as an observable entity keyed by DBID. It carries a
 * name, description, credential type, username, password and domain, plus timestamps for creation,
 * last change and last use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace drarenix.PCList.Classes;

public partial class NetworkDeviceCredentials : ObservableObject
{
	[ObservableProperty, Key]
	public partial int DBID { get; set; }

	[ObservableProperty]
	public partial string Name { get; set; } = string.Empty;

	[ObservableProperty]
	public partial string Description { get; set; } = string.Empty;

	[ObservableProperty]
	public partial CredentialTypes CredentialType { get; set; } = CredentialTypes.Windows;

	[ObservableProperty]
	public partial string Username { get; set; } = string.Empty;

	[ObservableProperty]
	public partial string Password { get; set; } = string.Empty;

	[ObservableProperty]
	public partial string Domain { get; set; } = string.Empty;

	/// <summary>
	/// Created is stamped in UTC when the object is constructed. LastChange and LastUse start at
	/// DateTime.MinValue.
	/// </summary>
	[ObservableProperty]
	public partial DateTime Created { get; set; } = DateTime.UtcNow;

	[ObservableProperty]
	public partial DateTime LastChange { get; set; } = DateTime.MinValue;

	[ObservableProperty]
	public partial DateTime LastUse { get; set; } = DateTime.MinValue;
}
