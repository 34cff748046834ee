using Microsoft.Maui.Controls;
using LORNEZA.API;
using LORNEZA.ExtendedCarouselView;
using LORNEZA.Models;
using LORNEZA.Models.Conditionals;
using LORNEZA.Models.Constants;
using LORNEZA.Repository.Interface;
using LORNEZA.Repository.Service;
using LORNEZA.Models.Conditionals;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using Svg.Skia;
using SkiaSharp.Views.Maui.Controls;
using LORNEZA.Models.Constants;
using LORNEZA.UserInterface.MultiView;

namespace LORNEZA;

public partial class VideoFilterPage : ContentPage
{
}
