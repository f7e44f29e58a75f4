using GalleDor.InventoryLib;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalleDor
{
    public class DebugProductsPageViewModel
    {
        //list of products
        private List<Product> _items;

        public List<Product> ProductList
        {
            get { return _items; }
        }


        /// <summary>
        /// Products are read once when the page is built. A plain List is not observable, so later
        /// changes are not shown.
        /// </summary>
        public DebugProductsPageViewModel()
        {
             _items = GalleDor.InventoryLib.Repository.ProductDB.GetAllProducts();

        }
    }


    public partial class DebugProductsPage : ContentPage
    {
        DebugProductsPageViewModel _viewmodel;
        public DebugProductsPage()
        {
            // itemList exists only after InitializeComponent, so the template must be assigned
            // after it.
            InitializeComponent();

            _viewmodel = new DebugProductsPageViewModel();
            BindingContext = _viewmodel;

            //Since it's easier to use xaml based or custom controls
            //we need to tell the ListView which control (called a cell) to use
            //to present each item in the list
            itemList.ItemTemplate = new DataTemplate(typeof(DebugProductCell));

                   
            //Set hidden navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

        }


        void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            this.OnBackButtonPressed();
        }

        //Override the built-in back command
        protected override bool OnBackButtonPressed()
        {

            // PopAsync is not awaited. Returning true marks the back press as handled so the
            // system doesn't act on it too.
            Navigation.PopAsync();
            return true;
        }

    }

    public class DebugProductCell : ViewCell
    {
        //Since we're using a custom ViewCell to display each item we have to provide a way
        //to grab a reference to the bound item in any event handlers.
        //To do this we create a Bindable property for containig the item
        //(in this case our Product item), any time the BindingContext value changes
        //the CellItem property will update with the appropriate object instance.
        public static readonly BindableProperty ItemProperty =
            BindableProperty.Create("CellItem", typeof(Product),
                typeof(DebugProductCell), null, BindingMode.OneWay);

        public Product CellItem
        {
            get { return (Product)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        Label ServerProdidLabel;
        Label PltnoLabel;
        Label PltnmeLabel;
        Label ProdDescrLabel;
        Label IdLabel;

        public DebugProductCell()
        {
            // The "TinyText" and "SmallText" keys must exist in the application resources when a
            // cell is created, or the lookup throws.
            ServerProdidLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 75,
                Style = (Style)Application.Current.Resources["TinyText"]
            };
            // Each label binds by name to a Product property through the cell's BindingContext.
            ServerProdidLabel.SetBinding(Label.TextProperty, "ServerProductId");

            IdLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 75,
                Style = (Style)Application.Current.Resources["TinyText"]
            };
            IdLabel.SetBinding(Label.TextProperty, "Id");

            PltnoLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["TinyText"]
            };
            PltnoLabel.SetBinding(Label.TextProperty, "Pltno");


            PltnmeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["SmallText"]
            };
            PltnmeLabel.SetBinding(Label.TextProperty, "Pltnme");

            ProdDescrLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["SmallText"]
            };
            ProdDescrLabel.SetBinding(Label.TextProperty, "SourceName");

         
            //Build the View
            Grid dataLayout = new Grid();
            dataLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            dataLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            dataLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The first column takes one quarter of the width and the second takes three quarters.
            dataLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dataLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            dataLayout.Children.Add(IdLabel, 0, 0);
            dataLayout.Children.Add(ServerProdidLabel, 1, 0);

            dataLayout.Children.Add(PltnoLabel, 0, 1);

            dataLayout.Children.Add(PltnmeLabel, 1, 1);

            dataLayout.Children.Add(ProdDescrLabel, 1, 2);


            //Set the View property so we display the contents of our layout
            dataLayout.Padding = new Thickness(2, 7, 2, 7);
            View = dataLayout;

        }

        //Called any time the BindingContext changes, so we can update our CellItem property
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // BindingContext can be null while the cell is detached. A non-Product item makes the
            // cast throw.
            if (BindingContext != null)
                CellItem = (Product)BindingContext;
        }
    }
}
