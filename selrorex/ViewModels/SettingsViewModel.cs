/*
 * Backs a settings screen that offers two API targets, shows which one Settings.Production points
 * at, and switches to the picked one with a forced re-login. Refresh, run through Init or its
 * command, syncs SelectedApiAddress from Settings.Production. Save compares the two and, on a
 * change, writes the new value into Settings and the current user before calling Logout. Logout
 * broadcasts a ClearedDatabaseMessage, drops the token, persists the user and navigates to the
 * login route. CheckPermissions stands apart and only reads permission states to show a summary
 * alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using selrorex.Models;
using selrorex.Services;
using Xamarin.CommunityToolkit.Extensions;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using selrorex.Messages;
using ExifLibrary;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace selrorex.ViewModels;

public partial class SettingsViewModel : BaseViewModelGen
{
	private IUserLoginDataBase _db;
	/// <summary>
	/// Only two targets are listed, and their Value fields are what Refresh matches against
	/// Settings.Production.
	/// </summary>
	public SettingsViewModel(IUserLoginDataBase userDB)
	{
		_db = userDB;
		ApiAddresses = new ObservableCollection<ItemValue>();
		ApiAddresses.Add(new ItemValue { Name = "Baza testowa", Value = EnumProd.Przodek });
		ApiAddresses.Add(new ItemValue { Name = "Baza produkcyjna", Value = 1 });
	}

	[ObservableProperty]
	string dataLog;

	[ObservableProperty]
	string logFiles;

	[ObservableProperty]
	ItemValue selectedApiAddress;

	[ObservableProperty]
	ObservableCollection<ItemValue> apiAddresses;

	[RelayCommand]
	async Task ApiAddressChanged()
	{
	}

	[RelayCommand]
	async Task Refresh()
	{
		DataLog = string.Empty;
		LogFiles = string.Empty;

		try
		{
			// If no entry's Value equals Settings.Production, FirstOrDefault yields null and
			// nothing is selected, so Save then changes nothing.
			SelectedApiAddress = ApiAddresses.Where(o => o.Value == Settings.Production).FirstOrDefault();

		}
		catch (Exception ex)
		{
			Log.Error(ex, "Setting.Refresh");
		}
		finally
		{
			// Cleared in finally so a failed lookup does not leave the refresh indicator running.
			IsRefreshing = false;
		}
	}

	public async void Init()
	{
		await Refresh();
	}

	[RelayCommand]
	async Task Save()
	{
		// Saving with nothing selected, or with the already active target, skips both the settings
		// write and the logout.
		if(SelectedApiAddress != null && Settings.Production != SelectedApiAddress.Value)
        {
			Log.Information($"[Settings.Save] zmiana API na {SelectedApiAddress.Value}");
			Settings.Production = SelectedApiAddress.Value;
			// The user record gets the new value too, because Logout persists Settings.CurrentUser
			// through the database.
			Settings.CurrentUser.Production = Settings.Production;
			
			await this.Logout();
		}
    }

	[RelayCommand]
	private async Task CheckPermissions()
	{
		// Statuses are only read here, never requested, and each missing one appends a line to
		// checkText.
		bool anyMissing = false;
		string checkText = "Brak uprawnień:\r\n";
		Log.Debug("[SettingsVM] CheckPermissions");

		PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
		if (status != PermissionStatus.Granted)
        {
            Log.Warning($"[SettingsVM.CheckPermissions] Permissions LocationWhenInUse not granted");
            // Location counts as missing only when neither the when-in-use nor the always
            // permission is granted.
            status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status != PermissionStatus.Granted)
            {
                Log.Warning($"[SettingsVM.CheckPermissions] Permissions LocationAlways not granted");
                checkText += "- Lokalizacja\r\n";
                anyMissing = true;
            }
        }

        status = await Permissions.CheckStatusAsync<Permissions.Camera>();
		if (status != PermissionStatus.Granted)
		{
			Log.Warning($"[SettingsVM.CheckPermissions] Permissions Camera not granted");
			checkText += "- Aparat\r\n";
			anyMissing = true;
		}

		status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
		if (status != PermissionStatus.Granted)
		{
			Log.Warning($"[SettingsVM.CheckPermissions] Permissions StorageRead not granted");
			checkText += "- Pamięć (odczyt)\r\n";
			anyMissing = true;
		}

		status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
		if (status != PermissionStatus.Granted)
		{
			Log.Warning($"[SettingsVM.CheckPermissions] Permissions StorageWrite not granted");
			checkText += "- Pamięć (zapis)\r\n";
			anyMissing = true;
		}

		if(anyMissing)
        {
			await Application.Current.MainPage.DisplayAlert("Uprawnienia", checkText, "OK");
		}
		else
        {
			Log.Information($"All Permissions OK");
			await Application.Current.MainPage.DisplayAlert("Uprawnienia", "Wszystkie uprawnienia nadane.", "OK");
		}
	}

	[RelayCommand]
	private async Task Logout()
	{
		Log.Information("Logout {USER}", Settings.CurrentUser.UserID);
		// Recipients registered for ClearedDatabaseMessage are notified with the reason text
		// passed here.
		WeakReferenceMessenger.Default.Send(new ClearedDatabaseMessage("Logout"));
		Settings.CurrentUser.Token = null;
		Settings.ReLogin = true;

		await _db.UpdateItemAsync(Settings.CurrentUser);

		// The current page is popped first, then the app switches to the absolute login route with
		// ReLogin=true in the query.
		await Shell.Current.GoToAsync("..");

		await Shell.Current.GoToAsync("///LoginPage?ReLogin=true");
	}

}
