/*
 * Collects record counts from the customer and commission-object databases into name/value rows
 * for a statistics view. Refresh rebuilds StatItems from scratch on each call and sets
 * IsRefreshing around the work.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using selrorex.Models;
using selrorex.Services;

namespace selrorex.ViewModels;

public partial class StatViewModel : BaseViewModelGen
{
	[ObservableProperty]
	string firstName;

	[ObservableProperty]
	ObservableCollection<ItemValue> statItems;

	[ObservableProperty]
	private bool isRefreshing;

	private IDataCommissionObject _commisionObjectDB;
	private readonly ICustomerDatabase _customerDB;

	public StatViewModel(IDataCommissionObject commissionObjectDatabase, ICustomerDatabase customerDatabase)
	{
		_commisionObjectDB = commissionObjectDatabase;
		_customerDB = customerDatabase;
	}

	[RelayCommand]
	public async Task Refresh()
	{
		IsRefreshing = true;
		try
		{
			// The new collection is assigned first and filled afterwards, so if a later database
			// call throws, the rows added so far stay visible and the error is only logged.
			StatItems = new ObservableCollection<ItemValue>();
			var customers = await _customerDB.GetItemsAsync();
			StatItems.Add(new ItemValue { Name = "Wszyskich Klientów", Value = customers.Count });

			var objects = await _commisionObjectDB.GetItemsAsync();
			StatItems.Add(new ItemValue { Name = "Wszyskich Obiektów", Value = objects.Count });

			// The object list is loaded once and filtered in memory. Two counts come from
			// IsMountedStatus (1 and 2) and two from Status (4 and 5), so one object can fall into
			// both kinds of count.
			var matching = objects.FindAll(o => o.IsMountedStatus == 1);
			StatItems.Add(new ItemValue { Name = "Zamontowanych Obiektów", Value = matching.Count });

			matching = objects.FindAll(o => o.IsMountedStatus == 2);
			StatItems.Add(new ItemValue { Name = "Odmowa realizacja dla Obiektów", Value = matching.Count });

			matching = objects.FindAll(o => o.Status == 4);
			StatItems.Add(new ItemValue { Name = "Zakończonych Obiektów", Value = matching.Count });

			matching = objects.FindAll(o => o.Status == 5);
			StatItems.Add(new ItemValue { Name = "Przekazanych Obiektów", Value = matching.Count });

			var photos = await _commisionObjectDB.GetAllPhotos();
			StatItems.Add(new ItemValue { Name = "Zdjęć do przekazania", Value = photos.Count });
		}
		catch (Exception ex)
		{
			Log.Error(ex, "StatVM");
		}
		finally
		{
			IsRefreshing = false;
		}
	}
}
