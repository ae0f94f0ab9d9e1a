#pragma warning disable 1591

namespace TouchController
{
 	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		public static void UpdateIdValues()
		{
		}

		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public partial class Animation
		{
			
			// aapt resource value: 0x7f040000
			public const int dialog_enter = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int dialog_exit = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int rotate_animation = 2130968578;
			
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int btn_button_selector = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int btn_connect_selector = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int btn_connect_style_normal = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int btn_connect_style_selected = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int btn_delete_selector = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int btn_delete_style_normal = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int btn_delete_style_press = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int btn_devices_selector = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int btn_devices_style_normal = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int btn_devices_style_press = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int btn_home_selector = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int btn_home_style_normal = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int btn_home_style_press = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int btn_inout_selector = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int btn_inout_selector_red = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int btn_inout_textcolor_selector = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int btn_mute2_selector = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int btn_mute2_style_mute = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int btn_mute2_style_normal = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int btn_mute_selector = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int btn_mute_style_mute = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int btn_mute_style_normal = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int btn_normalbutton_selector = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int btn_online_selector = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int btn_power_selector = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int btn_power_style_normal = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int btn_power_style_selected = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int btn_scene_selector = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int btn_search_selector = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int btn_search_style_normal = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int btn_search_style_press = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int btn_setting_selector = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int btn_setting_style_normal = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int btn_setting_style_selected = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int btn_totalmute_selector = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int btn_totalmute_style_mute = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int btn_totalmute_style_normal = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int btnconnect_normal = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int btnconnect_selected = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int btndelete_normal = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int btndevices_normal = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int btnhome_normal = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int btnmute2_mute = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int btnmute2_normal = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int btnmute_mute = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int btnmute_normal = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int btnpower_normal = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int btnsearch_normal = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int btnsetting_normal = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int btnsetting_selected = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int btntotalmute_mute = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int btntotalmute_normal = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int button_styles_normal = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int button_styles_normal_greenbg = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int button_styles_normal_noborder = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int button_styles_normal_red = 2130837559;
			
			// aapt resource value: 0x7f020038
			public const int button_styles_press = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int button_styles_press_noborder = 2130837561;
			
			// aapt resource value: 0x7f02003a
			public const int button_styles_selected = 2130837562;
			
			// aapt resource value: 0x7f02003b
			public const int button_styles_selected_press = 2130837563;
			
			// aapt resource value: 0x7f02003c
			public const int button_styles_selected_red = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int button_styles_selected_redbg = 2130837565;
			
			// aapt resource value: 0x7f02004a
			public const int CurMatrixBtnSelector = 2130837578;
			
			// aapt resource value: 0x7f02003e
			public const int dialog_loading = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int dialog_loading_img = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int equalizer_seekbar_progress = 2130837568;
			
			// aapt resource value: 0x7f020041
			public const int equalizer_seekbar_thumb = 2130837569;
			
			// aapt resource value: 0x7f020042
			public const int equalizer_seekbar_thumb2 = 2130837570;
			
			// aapt resource value: 0x7f02004e
			public const int gm_switch_off = 2130837582;
			
			// aapt resource value: 0x7f02004d
			public const int gm_switch_off_selected = 2130837581;
			
			// aapt resource value: 0x7f02004f
			public const int gm_switch_on = 2130837583;
			
			// aapt resource value: 0x7f020043
			public const int Icon = 2130837571;
			
			// aapt resource value: 0x7f020044
			public const int loading_bg = 2130837572;
			
			// aapt resource value: 0x7f020049
			public const int MatrixBtnSelector = 2130837577;
			
			// aapt resource value: 0x7f020051
			public const int my_auto_bg_checked_z = 2130837585;
			
			// aapt resource value: 0x7f020050
			public const int my_auto_bg_unchecked_z = 2130837584;
			
			// aapt resource value: 0x7f02004b
			public const int my_auto_out_bg = 2130837579;
			
			// aapt resource value: 0x7f02004c
			public const int my_auto_out_bg_on = 2130837580;
			
			// aapt resource value: 0x7f020045
			public const int sharp_styles_offline = 2130837573;
			
			// aapt resource value: 0x7f020046
			public const int sharp_styles_online = 2130837574;
			
			// aapt resource value: 0x7f020047
			public const int txt_deivces_selector = 2130837575;
			
			// aapt resource value: 0x7f020048
			public const int txt_filename_selector = 2130837576;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f0800a2
			public const int AM_btn_auto_excu = 2131230882;
			
			// aapt resource value: 0x7f0800a6
			public const int AM_btn_reset_auto = 2131230886;
			
			// aapt resource value: 0x7f0800a1
			public const int AM_hsv_auto = 2131230881;
			
			// aapt resource value: 0x7f08009f
			public const int AM_linear_auto = 2131230879;
			
			// aapt resource value: 0x7f0800a0
			public const int AM_linear_auto_out = 2131230880;
			
			// aapt resource value: 0x7f0800a4
			public const int AM_slider_auto_gain = 2131230884;
			
			// aapt resource value: 0x7f0800a5
			public const int AM_slider_auto_ratio = 2131230885;
			
			// aapt resource value: 0x7f0800a3
			public const int AM_slider_auto_time = 2131230883;
			
			// aapt resource value: 0x7f08000d
			public const int AutoPro_SeekBar = 2131230733;
			
			// aapt resource value: 0x7f080009
			public const int AutoPro_Text = 2131230729;
			
			// aapt resource value: 0x7f08000e
			public const int AutoPro_Unit = 2131230734;
			
			// aapt resource value: 0x7f08000b
			public const int AutoPro_Value = 2131230731;
			
			// aapt resource value: 0x7f08000a
			public const int AutoPro_line1 = 2131230730;
			
			// aapt resource value: 0x7f08000c
			public const int AutoPro_line2 = 2131230732;
			
			// aapt resource value: 0x7f08000f
			public const int AutoSeekBar_channelText = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int AutoSeekBar_line1 = 2131230736;
			
			// aapt resource value: 0x7f080012
			public const int AutoSeekBar_line2 = 2131230738;
			
			// aapt resource value: 0x7f080019
			public const int AutoSeekBar_relativeLayout = 2131230745;
			
			// aapt resource value: 0x7f08001b
			public const int AutoSeekBar_slPR = 2131230747;
			
			// aapt resource value: 0x7f080011
			public const int AutoSeekBar_textView1 = 2131230737;
			
			// aapt resource value: 0x7f080014
			public const int AutoSeekBar_tickSeekBar1 = 2131230740;
			
			// aapt resource value: 0x7f08001a
			public const int AutoSeekBar_txtPR = 2131230746;
			
			// aapt resource value: 0x7f080015
			public const int AutoSeekBar_verticalSeekBar1 = 2131230741;
			
			// aapt resource value: 0x7f08009e
			public const int BtnMatrixRouteClear = 2131230878;
			
			// aapt resource value: 0x7f08009d
			public const int BtnMatrixRouteReset = 2131230877;
			
			// aapt resource value: 0x7f080099
			public const int ChannelText = 2131230873;
			
			// aapt resource value: 0x7f080052
			public const int GainSeekBar_Mask = 2131230802;
			
			// aapt resource value: 0x7f08004e
			public const int GainSeekBar_VUPannel = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int GainSeekBar_channelText = 2131230799;
			
			// aapt resource value: 0x7f08004a
			public const int GainSeekBar_line1 = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int GainSeekBar_line2 = 2131230795;
			
			// aapt resource value: 0x7f080050
			public const int GainSeekBar_relativeLayout = 2131230800;
			
			// aapt resource value: 0x7f080049
			public const int GainSeekBar_textView1 = 2131230793;
			
			// aapt resource value: 0x7f08004c
			public const int GainSeekBar_tickSeekBar1 = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int GainSeekBar_verticalSeekBar1 = 2131230797;
			
			// aapt resource value: 0x7f080094
			public const int Mask = 2131230868;
			
			// aapt resource value: 0x7f080056
			public const int MatrixGainSeekBar_line1 = 2131230806;
			
			// aapt resource value: 0x7f080057
			public const int MatrixGainSeekBar_relativeLayout = 2131230807;
			
			// aapt resource value: 0x7f080055
			public const int MatrixGainSeekBar_textView1 = 2131230805;
			
			// aapt resource value: 0x7f080058
			public const int MatrixGainSeekBar_tickSeekBar1 = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int MatrixGainSeekBar_verticalSeekBar1 = 2131230809;
			
			// aapt resource value: 0x7f080073
			public const int MatrixSeekBar_channelText = 2131230835;
			
			// aapt resource value: 0x7f08006f
			public const int MatrixSeekBar_line1 = 2131230831;
			
			// aapt resource value: 0x7f080070
			public const int MatrixSeekBar_line2 = 2131230832;
			
			// aapt resource value: 0x7f080074
			public const int MatrixSeekBar_line3 = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int MatrixSeekBar_relativeLayout = 2131230837;
			
			// aapt resource value: 0x7f08006e
			public const int MatrixSeekBar_textView1 = 2131230830;
			
			// aapt resource value: 0x7f080071
			public const int MatrixSeekBar_tickSeekBar1 = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int MatrixSeekBar_verticalSeekBar1 = 2131230834;
			
			// aapt resource value: 0x7f0800ad
			public const int PRText = 2131230893;
			
			// aapt resource value: 0x7f08009a
			public const int SeekBar = 2131230874;
			
			// aapt resource value: 0x7f08009b
			public const int TickBar = 2131230875;
			
			// aapt resource value: 0x7f08009c
			public const int ValueText = 2131230876;
			
			// aapt resource value: 0x7f080092
			public const int autoLayout = 2131230866;
			
			// aapt resource value: 0x7f080047
			public const int autoMixer = 2131230791;
			
			// aapt resource value: 0x7f08001e
			public const int begLoading = 2131230750;
			
			// aapt resource value: 0x7f08008c
			public const int btnAuto = 2131230860;
			
			// aapt resource value: 0x7f080004
			public const int btnAutoExcu = 2131230724;
			
			// aapt resource value: 0x7f080018
			public const int btnAutoMute = 2131230744;
			
			// aapt resource value: 0x7f080017
			public const int btnAutoPower = 2131230743;
			
			// aapt resource value: 0x7f080003
			public const int btnAutoReset = 2131230723;
			
			// aapt resource value: 0x7f0800ab
			public const int btnBypass = 2131230891;
			
			// aapt resource value: 0x7f08008f
			public const int btnConnect = 2131230863;
			
			// aapt resource value: 0x7f08001f
			public const int btnDevice = 2131230751;
			
			// aapt resource value: 0x7f08002f
			public const int btnFileName = 2131230767;
			
			// aapt resource value: 0x7f080088
			public const int btnHome = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int btnIn = 2131230857;
			
			// aapt resource value: 0x7f08007c
			public const int btnLoad = 2131230844;
			
			// aapt resource value: 0x7f08008b
			public const int btnMatrix = 2131230859;
			
			// aapt resource value: 0x7f080077
			public const int btnMatrixClear = 2131230839;
			
			// aapt resource value: 0x7f080076
			public const int btnMatrixReset = 2131230838;
			
			// aapt resource value: 0x7f080051
			public const int btnMute = 2131230801;
			
			// aapt resource value: 0x7f080025
			public const int btnNewDevice = 2131230757;
			
			// aapt resource value: 0x7f080087
			public const int btnOK = 2131230855;
			
			// aapt resource value: 0x7f080020
			public const int btnOnline = 2131230752;
			
			// aapt resource value: 0x7f08008a
			public const int btnOut = 2131230858;
			
			// aapt resource value: 0x7f080021
			public const int btnRemoveDevice = 2131230753;
			
			// aapt resource value: 0x7f08008d
			public const int btnScene = 2131230861;
			
			// aapt resource value: 0x7f080024
			public const int btnSearch = 2131230756;
			
			// aapt resource value: 0x7f080090
			public const int btnSetting = 2131230864;
			
			// aapt resource value: 0x7f080028
			public const int devList = 2131230760;
			
			// aapt resource value: 0x7f08002b
			public const int deviceList = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int dialog_loading_view = 2131230764;
			
			// aapt resource value: 0x7f080035
			public const int gainCh0 = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int gainCh1 = 2131230774;
			
			// aapt resource value: 0x7f08003f
			public const int gainCh10 = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int gainCh11 = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int gainCh12 = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int gainCh13 = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int gainCh14 = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int gainCh15 = 2131230788;
			
			// aapt resource value: 0x7f080037
			public const int gainCh2 = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int gainCh3 = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int gainCh4 = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int gainCh5 = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int gainCh6 = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int gainCh7 = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int gainCh8 = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int gainCh9 = 2131230782;
			
			// aapt resource value: 0x7f080034
			public const int gainInLayout = 2131230772;
			
			// aapt resource value: 0x7f080031
			public const int gainLayout = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int gainMain = 2131230770;
			
			// aapt resource value: 0x7f08005b
			public const int gainMatrix = 2131230811;
			
			// aapt resource value: 0x7f080005
			public const int hsvAuto = 2131230725;
			
			// aapt resource value: 0x7f080007
			public const int hsvAutoOut = 2131230727;
			
			// aapt resource value: 0x7f080033
			public const int hsvGain = 2131230771;
			
			// aapt resource value: 0x7f08001d
			public const int imageView1 = 2131230749;
			
			// aapt resource value: 0x7f08007a
			public const int imgMyToggle = 2131230842;
			
			// aapt resource value: 0x7f080054
			public const int langList = 2131230804;
			
			// aapt resource value: 0x7f080029
			public const int languageList = 2131230761;
			
			// aapt resource value: 0x7f080006
			public const int linearAuto = 2131230726;
			
			// aapt resource value: 0x7f080008
			public const int linearAutoOut = 2131230728;
			
			// aapt resource value: 0x7f08001c
			public const int linearLayout1 = 2131230748;
			
			// aapt resource value: 0x7f080022
			public const int linearLayout2 = 2131230754;
			
			// aapt resource value: 0x7f08005c
			public const int linearMatrix = 2131230812;
			
			// aapt resource value: 0x7f08005a
			public const int linearMatrixGain = 2131230810;
			
			// aapt resource value: 0x7f080078
			public const int linearMyToggle = 2131230840;
			
			// aapt resource value: 0x7f08005d
			public const int linearRow0 = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int linearRow1 = 2131230814;
			
			// aapt resource value: 0x7f080067
			public const int linearRow10 = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int linearRow11 = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int linearRow12 = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int linearRow13 = 2131230826;
			
			// aapt resource value: 0x7f08006b
			public const int linearRow14 = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int linearRow15 = 2131230828;
			
			// aapt resource value: 0x7f08006d
			public const int linearRow16 = 2131230829;
			
			// aapt resource value: 0x7f08005f
			public const int linearRow2 = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int linearRow3 = 2131230816;
			
			// aapt resource value: 0x7f080061
			public const int linearRow4 = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int linearRow5 = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int linearRow6 = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int linearRow7 = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int linearRow8 = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int linearRow9 = 2131230822;
			
			// aapt resource value: 0x7f080013
			public const int linear_AutoBtn = 2131230739;
			
			// aapt resource value: 0x7f080016
			public const int linear_PR = 2131230742;
			
			// aapt resource value: 0x7f08007f
			public const int lstBox = 2131230847;
			
			// aapt resource value: 0x7f08007e
			public const int lstFile = 2131230846;
			
			// aapt resource value: 0x7f080091
			public const int matrixLayout = 2131230865;
			
			// aapt resource value: 0x7f080048
			public const int matrixMixer = 2131230792;
			
			// aapt resource value: 0x7f0800a9
			public const int myTb_img_pic = 2131230889;
			
			// aapt resource value: 0x7f0800a7
			public const int myTb_linear_auto_out = 2131230887;
			
			// aapt resource value: 0x7f0800a8
			public const int myTb_txt_text = 2131230888;
			
			// aapt resource value: 0x7f08002d
			public const int progressBar1 = 2131230765;
			
			// aapt resource value: 0x7f080046
			public const int sceneLayout = 2131230790;
			
			// aapt resource value: 0x7f080027
			public const int scrollView1 = 2131230759;
			
			// aapt resource value: 0x7f080045
			public const int settingLayout = 2131230789;
			
			// aapt resource value: 0x7f0800aa
			public const int slGain = 2131230890;
			
			// aapt resource value: 0x7f0800ac
			public const int slPR = 2131230892;
			
			// aapt resource value: 0x7f0800ae
			public const int slValue = 2131230894;
			
			// aapt resource value: 0x7f080000
			public const int sliderAutoGain = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int sliderAutoRatio = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int sliderAutoTime = 2131230722;
			
			// aapt resource value: 0x7f080082
			public const int tbxDevice = 2131230850;
			
			// aapt resource value: 0x7f080085
			public const int tbxGateway = 2131230853;
			
			// aapt resource value: 0x7f080084
			public const int tbxIP = 2131230852;
			
			// aapt resource value: 0x7f080086
			public const int tbxMask = 2131230854;
			
			// aapt resource value: 0x7f080096
			public const int tickBar = 2131230870;
			
			// aapt resource value: 0x7f08002e
			public const int tipTextView = 2131230766;
			
			// aapt resource value: 0x7f080030
			public const int toolsBanner = 2131230768;
			
			// aapt resource value: 0x7f080098
			public const int txtChannel = 2131230872;
			
			// aapt resource value: 0x7f08008e
			public const int txtDevName = 2131230862;
			
			// aapt resource value: 0x7f080023
			public const int txtDevice = 2131230755;
			
			// aapt resource value: 0x7f080081
			public const int txtDeviceName = 2131230849;
			
			// aapt resource value: 0x7f08007d
			public const int txtFileName = 2131230845;
			
			// aapt resource value: 0x7f080083
			public const int txtIP = 2131230851;
			
			// aapt resource value: 0x7f080053
			public const int txtLanguage = 2131230803;
			
			// aapt resource value: 0x7f080079
			public const int txtMyToggleText = 2131230841;
			
			// aapt resource value: 0x7f0800af
			public const int txtProName = 2131230895;
			
			// aapt resource value: 0x7f0800b0
			public const int txtProUnit = 2131230896;
			
			// aapt resource value: 0x7f08007b
			public const int txtScene = 2131230843;
			
			// aapt resource value: 0x7f080080
			public const int txtSetting = 2131230848;
			
			// aapt resource value: 0x7f080097
			public const int txtValue = 2131230871;
			
			// aapt resource value: 0x7f08002a
			public const int txtVersion = 2131230762;
			
			// aapt resource value: 0x7f080095
			public const int verticalSeekBar = 2131230869;
			
			// aapt resource value: 0x7f080026
			public const int view2 = 2131230758;
			
			// aapt resource value: 0x7f080093
			public const int vuPannel = 2131230867;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f030015
			public const int activity_main = 2130903061;
			
			// aapt resource value: 0x7f030014
			public const int activity_start = 2130903060;
			
			// aapt resource value: 0x7f030019
			public const int auto_mixer = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int auto_mixer_out = 2130903066;
			
			// aapt resource value: 0x7f030000
			public const int AutoMixer = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int AutoProSeekBar = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int AutoSeekBar = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int BeginningActivity = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int DeviceItem = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int DeviceList = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int DevicesPanel = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int dialog_loading = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int FileItem = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int GainPanel = 2130903049;
			
			// aapt resource value: 0x7f030016
			public const int gainpannel = 2130903062;
			
			// aapt resource value: 0x7f03000a
			public const int GainSeekBar = 2130903050;
			
			// aapt resource value: 0x7f030017
			public const int item_selectBox = 2130903063;
			
			// aapt resource value: 0x7f03000b
			public const int LanguageList = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int MatrixGainSeekBar = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int MatrixMixer = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int MatrixSeekBar = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int MyToggleButton = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int SceneLayout = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int SelectBox = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int SettingLayout = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int ToolsBanner = 2130903059;
			
			// aapt resource value: 0x7f03001b
			public const int view_ctl_auto_mixer = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int view_ctl_auto_seek_bar = 2130903068;
			
			// aapt resource value: 0x7f030018
			public const int ViewGainSeekBar = 2130903064;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Menu
		{
			
			// aapt resource value: 0x7f070000
			public const int popup = 2131165184;
			
			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f050000
			public const int ApplicationName = 2131034112;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public partial class Style
		{
			
			// aapt resource value: 0x7f060004
			public const int MyDialogStyle = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int PopWindowAnimStyle = 2131099653;
			
			// aapt resource value: 0x7f060003
			public const int Theme_Splash = 2131099651;
			
			// aapt resource value: 0x7f060002
			public const int popmenuDivier = 2131099650;
			
			// aapt resource value: 0x7f060000
			public const int popmenuStyle = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int popmeuText = 2131099649;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
