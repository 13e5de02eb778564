/*
 * Loads Store records, maps each one to a StoreDisplay through an AutoMapper mapper built once in
 * the constructor, and numbers them for display in StoreItems.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using selrorex.Models;
using selrorex.Services;
using Xamarin.CommunityToolkit.Extensions;
using System.Collections.Generic;
using AutoMapper;

namespace selrorex.ViewModels;

public partial class StoreViewModel : BaseViewModelGen
{
	private readonly IStoreDatabase storeDatabase;
	private IMapper _mapper;

	public StoreViewModel(IStoreDatabase storeDatabase)
	{
		this.storeDatabase = storeDatabase;
		_mapper = ConfigureAutomapper();
	}

    /// <summary>
    /// Maps both directions between Store and StoreDisplay by default member matching; only the
    /// Store-to-StoreDisplay direction is used in this class.
    /// </summary>
    private IMapper ConfigureAutomapper()
	{
		MapperConfiguration config = new MapperConfiguration(cfg =>
		{
			cfg.CreateMap<Store, StoreDisplay>();
			cfg.CreateMap<StoreDisplay, Store>();
		});

		return config.CreateMapper();
	}

	[ObservableProperty]
	ObservableCollection<StoreDisplay> _storeItems;

	[RelayCommand]
	public async Task Refresh()
	{
		IsRefreshing = true;
		try
		{
			List<Store> sklady = await storeDatabase.GetItemsAsync();
			List<StoreDisplay> sklady1 = _mapper.Map<List<StoreDisplay>>(sklady);

			// LP is the 1-based position in the order the database returned, so three stores get
			// 1, 2 and 3.
			for (int i = 0; i < sklady1.Count; i++)
			{
				sklady1[i].LP = i + 1;
			}

			// StoreItems is replaced only after mapping and numbering succeed, so after an
			// exception the previous list stays shown.
			StoreItems = new ObservableCollection<StoreDisplay>(sklady1);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Store.Refresh");
		}
		finally
		{
			IsRefreshing = false;
		}
	}
}
