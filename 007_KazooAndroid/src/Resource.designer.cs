#pragma warning disable 1591

namespace KazooAndroid {
	
	
	public partial class Resource {
		
		public partial class Dimension {
			
			// aapt resource value: 0x7f060000
			public const int DatumGridMediaPresetSpacing = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int HeaderFontSize = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int MyMusicGridColumnWidth = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int NowPlayingFooterHeight = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int PinsGridColumnWidth = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int abc_action_bar_content_inset_material = 2131099653;
			
			// aapt resource value: 0x7f060006
			public const int abc_action_bar_content_inset_with_nav = 2131099654;
			
			// aapt resource value: 0x7f060007
			public const int abc_action_bar_default_height_material = 2131099655;
			
			// aapt resource value: 0x7f060008
			public const int abc_action_bar_default_padding_end_material = 2131099656;
			
			// aapt resource value: 0x7f060009
			public const int abc_action_bar_default_padding_start_material = 2131099657;
			
			// aapt resource value: 0x7f06000a
			public const int abc_action_bar_elevation_material = 2131099658;
			
			// aapt resource value: 0x7f06000b
			public const int abc_action_bar_icon_vertical_padding_material = 2131099659;
			
			// aapt resource value: 0x7f06000c
			public const int abc_action_bar_overflow_padding_end_material = 2131099660;
			
			// aapt resource value: 0x7f06000d
			public const int abc_action_bar_overflow_padding_start_material = 2131099661;
			
			// aapt resource value: 0x7f06000e
			public const int abc_action_bar_progress_bar_size = 2131099662;
			
			// aapt resource value: 0x7f06000f
			public const int abc_action_bar_stacked_max_height = 2131099663;
			
			// aapt resource value: 0x7f060010
			public const int abc_action_bar_stacked_tab_max_width = 2131099664;
			
			// aapt resource value: 0x7f060011
			public const int abc_action_bar_subtitle_bottom_margin_material = 2131099665;
			
			// aapt resource value: 0x7f060012
			public const int abc_action_bar_subtitle_top_margin_material = 2131099666;
			
			// aapt resource value: 0x7f060013
			public const int abc_action_button_min_height_material = 2131099667;
			
			// aapt resource value: 0x7f060014
			public const int abc_action_button_min_width_material = 2131099668;
			
			// aapt resource value: 0x7f060015
			public const int abc_action_button_min_width_overflow_material = 2131099669;
			
			// aapt resource value: 0x7f060016
			public const int abc_alert_dialog_button_bar_height = 2131099670;
			
			// aapt resource value: 0x7f060017
			public const int abc_button_inset_horizontal_material = 2131099671;
			
			// aapt resource value: 0x7f060018
			public const int abc_button_inset_vertical_material = 2131099672;
			
			// aapt resource value: 0x7f060019
			public const int abc_button_padding_horizontal_material = 2131099673;
			
			// aapt resource value: 0x7f06001a
			public const int abc_button_padding_vertical_material = 2131099674;
			
			// aapt resource value: 0x7f06001b
			public const int abc_cascading_menus_min_smallest_width = 2131099675;
			
			// aapt resource value: 0x7f06001c
			public const int abc_config_prefDialogWidth = 2131099676;
			
			// aapt resource value: 0x7f06001d
			public const int abc_control_corner_material = 2131099677;
			
			// aapt resource value: 0x7f06001e
			public const int abc_control_inset_material = 2131099678;
			
			// aapt resource value: 0x7f06001f
			public const int abc_control_padding_material = 2131099679;
			
			// aapt resource value: 0x7f060020
			public const int abc_dialog_fixed_height_major = 2131099680;
			
			// aapt resource value: 0x7f060021
			public const int abc_dialog_fixed_height_minor = 2131099681;
			
			// aapt resource value: 0x7f060022
			public const int abc_dialog_fixed_width_major = 2131099682;
			
			// aapt resource value: 0x7f060023
			public const int abc_dialog_fixed_width_minor = 2131099683;
			
			// aapt resource value: 0x7f060024
			public const int abc_dialog_list_padding_bottom_no_buttons = 2131099684;
			
			// aapt resource value: 0x7f060025
			public const int abc_dialog_list_padding_top_no_title = 2131099685;
			
			// aapt resource value: 0x7f060026
			public const int abc_dialog_min_width_major = 2131099686;
			
			// aapt resource value: 0x7f060027
			public const int abc_dialog_min_width_minor = 2131099687;
			
			// aapt resource value: 0x7f060028
			public const int abc_dialog_padding_material = 2131099688;
			
			// aapt resource value: 0x7f060029
			public const int abc_dialog_padding_top_material = 2131099689;
			
			// aapt resource value: 0x7f06002a
			public const int abc_dialog_title_divider_material = 2131099690;
			
			// aapt resource value: 0x7f06002b
			public const int abc_disabled_alpha_material_dark = 2131099691;
			
			// aapt resource value: 0x7f06002c
			public const int abc_disabled_alpha_material_light = 2131099692;
			
			// aapt resource value: 0x7f06002d
			public const int abc_dropdownitem_icon_width = 2131099693;
			
			// aapt resource value: 0x7f06002e
			public const int abc_dropdownitem_text_padding_left = 2131099694;
			
			// aapt resource value: 0x7f06002f
			public const int abc_dropdownitem_text_padding_right = 2131099695;
			
			// aapt resource value: 0x7f060030
			public const int abc_edit_text_inset_bottom_material = 2131099696;
			
			// aapt resource value: 0x7f060031
			public const int abc_edit_text_inset_horizontal_material = 2131099697;
			
			// aapt resource value: 0x7f060032
			public const int abc_edit_text_inset_top_material = 2131099698;
			
			// aapt resource value: 0x7f060033
			public const int abc_floating_window_z = 2131099699;
			
			// aapt resource value: 0x7f060034
			public const int abc_list_item_padding_horizontal_material = 2131099700;
			
			// aapt resource value: 0x7f060035
			public const int abc_panel_menu_list_width = 2131099701;
			
			// aapt resource value: 0x7f060036
			public const int abc_progress_bar_height_material = 2131099702;
			
			// aapt resource value: 0x7f060037
			public const int abc_search_view_preferred_height = 2131099703;
			
			// aapt resource value: 0x7f060038
			public const int abc_search_view_preferred_width = 2131099704;
			
			// aapt resource value: 0x7f060039
			public const int abc_seekbar_track_background_height_material = 2131099705;
			
			// aapt resource value: 0x7f06003a
			public const int abc_seekbar_track_progress_height_material = 2131099706;
			
			// aapt resource value: 0x7f06003b
			public const int abc_select_dialog_padding_start_material = 2131099707;
			
			// aapt resource value: 0x7f06003c
			public const int abc_switch_padding = 2131099708;
			
			// aapt resource value: 0x7f06003d
			public const int abc_text_size_body_1_material = 2131099709;
			
			// aapt resource value: 0x7f06003e
			public const int abc_text_size_body_2_material = 2131099710;
			
			// aapt resource value: 0x7f06003f
			public const int abc_text_size_button_material = 2131099711;
			
			// aapt resource value: 0x7f060040
			public const int abc_text_size_caption_material = 2131099712;
			
			// aapt resource value: 0x7f060041
			public const int abc_text_size_display_1_material = 2131099713;
			
			// aapt resource value: 0x7f060042
			public const int abc_text_size_display_2_material = 2131099714;
			
			// aapt resource value: 0x7f060043
			public const int abc_text_size_display_3_material = 2131099715;
			
			// aapt resource value: 0x7f060044
			public const int abc_text_size_display_4_material = 2131099716;
			
			// aapt resource value: 0x7f060045
			public const int abc_text_size_headline_material = 2131099717;
			
			// aapt resource value: 0x7f060046
			public const int abc_text_size_large_material = 2131099718;
			
			// aapt resource value: 0x7f060047
			public const int abc_text_size_medium_material = 2131099719;
			
			// aapt resource value: 0x7f060048
			public const int abc_text_size_menu_header_material = 2131099720;
			
			// aapt resource value: 0x7f060049
			public const int abc_text_size_menu_material = 2131099721;
			
			// aapt resource value: 0x7f06004a
			public const int abc_text_size_small_material = 2131099722;
			
			// aapt resource value: 0x7f06004b
			public const int abc_text_size_subhead_material = 2131099723;
			
			// aapt resource value: 0x7f06004c
			public const int abc_text_size_subtitle_material_toolbar = 2131099724;
			
			// aapt resource value: 0x7f06004d
			public const int abc_text_size_title_material = 2131099725;
			
			// aapt resource value: 0x7f06004e
			public const int abc_text_size_title_material_toolbar = 2131099726;
			
			// aapt resource value: 0x7f06004f
			public const int compat_button_inset_horizontal_material = 2131099727;
			
			// aapt resource value: 0x7f060050
			public const int compat_button_inset_vertical_material = 2131099728;
			
			// aapt resource value: 0x7f060051
			public const int compat_button_padding_horizontal_material = 2131099729;
			
			// aapt resource value: 0x7f060052
			public const int compat_button_padding_vertical_material = 2131099730;
			
			// aapt resource value: 0x7f060053
			public const int compat_control_corner_material = 2131099731;
			
			// aapt resource value: 0x7f060054
			public const int design_appbar_elevation = 2131099732;
			
			// aapt resource value: 0x7f060055
			public const int design_bottom_navigation_active_item_max_width = 2131099733;
			
			// aapt resource value: 0x7f060056
			public const int design_bottom_navigation_active_text_size = 2131099734;
			
			// aapt resource value: 0x7f060057
			public const int design_bottom_navigation_elevation = 2131099735;
			
			// aapt resource value: 0x7f060058
			public const int design_bottom_navigation_height = 2131099736;
			
			// aapt resource value: 0x7f060059
			public const int design_bottom_navigation_item_max_width = 2131099737;
			
			// aapt resource value: 0x7f06005a
			public const int design_bottom_navigation_item_min_width = 2131099738;
			
			// aapt resource value: 0x7f06005b
			public const int design_bottom_navigation_margin = 2131099739;
			
			// aapt resource value: 0x7f06005c
			public const int design_bottom_navigation_shadow_height = 2131099740;
			
			// aapt resource value: 0x7f06005d
			public const int design_bottom_navigation_text_size = 2131099741;
			
			// aapt resource value: 0x7f06005e
			public const int design_bottom_sheet_modal_elevation = 2131099742;
			
			// aapt resource value: 0x7f06005f
			public const int design_bottom_sheet_peek_height_min = 2131099743;
			
			// aapt resource value: 0x7f060060
			public const int design_fab_border_width = 2131099744;
			
			// aapt resource value: 0x7f060061
			public const int design_fab_elevation = 2131099745;
			
			// aapt resource value: 0x7f060062
			public const int design_fab_image_size = 2131099746;
			
			// aapt resource value: 0x7f060063
			public const int design_fab_size_mini = 2131099747;
			
			// aapt resource value: 0x7f060064
			public const int design_fab_size_normal = 2131099748;
			
			// aapt resource value: 0x7f060065
			public const int design_fab_translation_z_pressed = 2131099749;
			
			// aapt resource value: 0x7f060066
			public const int design_navigation_elevation = 2131099750;
			
			// aapt resource value: 0x7f060067
			public const int design_navigation_icon_padding = 2131099751;
			
			// aapt resource value: 0x7f060068
			public const int design_navigation_icon_size = 2131099752;
			
			// aapt resource value: 0x7f060069
			public const int design_navigation_max_width = 2131099753;
			
			// aapt resource value: 0x7f06006a
			public const int design_navigation_padding_bottom = 2131099754;
			
			// aapt resource value: 0x7f06006b
			public const int design_navigation_separator_vertical_padding = 2131099755;
			
			// aapt resource value: 0x7f06006c
			public const int design_snackbar_action_inline_max_width = 2131099756;
			
			// aapt resource value: 0x7f06006d
			public const int design_snackbar_background_corner_radius = 2131099757;
			
			// aapt resource value: 0x7f06006e
			public const int design_snackbar_elevation = 2131099758;
			
			// aapt resource value: 0x7f06006f
			public const int design_snackbar_extra_spacing_horizontal = 2131099759;
			
			// aapt resource value: 0x7f060070
			public const int design_snackbar_max_width = 2131099760;
			
			// aapt resource value: 0x7f060071
			public const int design_snackbar_min_width = 2131099761;
			
			// aapt resource value: 0x7f060072
			public const int design_snackbar_padding_horizontal = 2131099762;
			
			// aapt resource value: 0x7f060073
			public const int design_snackbar_padding_vertical = 2131099763;
			
			// aapt resource value: 0x7f060074
			public const int design_snackbar_padding_vertical_2lines = 2131099764;
			
			// aapt resource value: 0x7f060075
			public const int design_snackbar_text_size = 2131099765;
			
			// aapt resource value: 0x7f060076
			public const int design_tab_max_width = 2131099766;
			
			// aapt resource value: 0x7f060077
			public const int design_tab_scrollable_min_width = 2131099767;
			
			// aapt resource value: 0x7f060078
			public const int design_tab_text_size = 2131099768;
			
			// aapt resource value: 0x7f060079
			public const int design_tab_text_size_2line = 2131099769;
			
			// aapt resource value: 0x7f06007a
			public const int disabled_alpha_material_dark = 2131099770;
			
			// aapt resource value: 0x7f06007b
			public const int disabled_alpha_material_light = 2131099771;
			
			// aapt resource value: 0x7f06007c
			public const int fastscroll_default_thickness = 2131099772;
			
			// aapt resource value: 0x7f06007d
			public const int fastscroll_margin = 2131099773;
			
			// aapt resource value: 0x7f06007e
			public const int fastscroll_minimum_range = 2131099774;
			
			// aapt resource value: 0x7f06007f
			public const int highlight_alpha_material_colored = 2131099775;
			
			// aapt resource value: 0x7f060080
			public const int highlight_alpha_material_dark = 2131099776;
			
			// aapt resource value: 0x7f060081
			public const int highlight_alpha_material_light = 2131099777;
			
			// aapt resource value: 0x7f060082
			public const int hint_alpha_material_dark = 2131099778;
			
			// aapt resource value: 0x7f060083
			public const int hint_alpha_material_light = 2131099779;
			
			// aapt resource value: 0x7f060084
			public const int hint_pressed_alpha_material_dark = 2131099780;
			
			// aapt resource value: 0x7f060085
			public const int hint_pressed_alpha_material_light = 2131099781;
			
			// aapt resource value: 0x7f060086
			public const int item_touch_helper_max_drag_scroll_per_frame = 2131099782;
			
			// aapt resource value: 0x7f060087
			public const int item_touch_helper_swipe_escape_max_velocity = 2131099783;
			
			// aapt resource value: 0x7f060088
			public const int item_touch_helper_swipe_escape_velocity = 2131099784;
			
			// aapt resource value: 0x7f060089
			public const int notification_action_icon_size = 2131099785;
			
			// aapt resource value: 0x7f06008a
			public const int notification_action_text_size = 2131099786;
			
			// aapt resource value: 0x7f06008b
			public const int notification_big_circle_margin = 2131099787;
			
			// aapt resource value: 0x7f06008c
			public const int notification_content_margin_start = 2131099788;
			
			// aapt resource value: 0x7f06008d
			public const int notification_large_icon_height = 2131099789;
			
			// aapt resource value: 0x7f06008e
			public const int notification_large_icon_width = 2131099790;
			
			// aapt resource value: 0x7f06008f
			public const int notification_main_column_padding_top = 2131099791;
			
			// aapt resource value: 0x7f060090
			public const int notification_media_narrow_margin = 2131099792;
			
			// aapt resource value: 0x7f060091
			public const int notification_right_icon_size = 2131099793;
			
			// aapt resource value: 0x7f060092
			public const int notification_right_side_padding_top = 2131099794;
			
			// aapt resource value: 0x7f060093
			public const int notification_small_icon_background_padding = 2131099795;
			
			// aapt resource value: 0x7f060094
			public const int notification_small_icon_size_as_large = 2131099796;
			
			// aapt resource value: 0x7f060095
			public const int notification_subtext_size = 2131099797;
			
			// aapt resource value: 0x7f060096
			public const int notification_top_pad = 2131099798;
			
			// aapt resource value: 0x7f060097
			public const int notification_top_pad_large_text = 2131099799;
			
			// aapt resource value: 0x7f060098
			public const int tooltip_corner_radius = 2131099800;
			
			// aapt resource value: 0x7f060099
			public const int tooltip_horizontal_padding = 2131099801;
			
			// aapt resource value: 0x7f06009a
			public const int tooltip_margin = 2131099802;
			
			// aapt resource value: 0x7f06009b
			public const int tooltip_precise_anchor_extra_offset = 2131099803;
			
			// aapt resource value: 0x7f06009c
			public const int tooltip_precise_anchor_threshold = 2131099804;
			
			// aapt resource value: 0x7f06009d
			public const int tooltip_vertical_padding = 2131099805;
			
			// aapt resource value: 0x7f06009e
			public const int tooltip_y_offset_non_touch = 2131099806;
			
			// aapt resource value: 0x7f06009f
			public const int tooltip_y_offset_touch = 2131099807;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f070006
			public const int abc_ab_share_pack_mtrl_alpha = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int abc_action_bar_item_background_material = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int abc_btn_borderless_material = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int abc_btn_check_material = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int abc_btn_check_to_on_mtrl_000 = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int abc_btn_check_to_on_mtrl_015 = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int abc_btn_colored_material = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int abc_btn_default_mtrl_shape = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int abc_btn_radio_material = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int abc_btn_radio_to_on_mtrl_000 = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int abc_btn_radio_to_on_mtrl_015 = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int abc_btn_switch_to_on_mtrl_00001 = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int abc_btn_switch_to_on_mtrl_00012 = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int abc_cab_background_internal_bg = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int abc_cab_background_top_material = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int abc_cab_background_top_mtrl_alpha = 2131165205;
			
			// aapt resource value: 0x7f070016
			public const int abc_control_background_material = 2131165206;
			
			// aapt resource value: 0x7f070017
			public const int abc_dialog_material_background = 2131165207;
			
			// aapt resource value: 0x7f070018
			public const int abc_edit_text_material = 2131165208;
			
			// aapt resource value: 0x7f070019
			public const int abc_ic_ab_back_material = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int abc_ic_arrow_drop_right_black_24dp = 2131165210;
			
			// aapt resource value: 0x7f07001b
			public const int abc_ic_clear_material = 2131165211;
			
			// aapt resource value: 0x7f07001c
			public const int abc_ic_commit_search_api_mtrl_alpha = 2131165212;
			
			// aapt resource value: 0x7f07001d
			public const int abc_ic_go_search_api_material = 2131165213;
			
			// aapt resource value: 0x7f07001e
			public const int abc_ic_menu_copy_mtrl_am_alpha = 2131165214;
			
			// aapt resource value: 0x7f07001f
			public const int abc_ic_menu_cut_mtrl_alpha = 2131165215;
			
			// aapt resource value: 0x7f070020
			public const int abc_ic_menu_overflow_material = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int abc_ic_menu_paste_mtrl_am_alpha = 2131165217;
			
			// aapt resource value: 0x7f070022
			public const int abc_ic_menu_selectall_mtrl_alpha = 2131165218;
			
			// aapt resource value: 0x7f070023
			public const int abc_ic_menu_share_mtrl_alpha = 2131165219;
			
			// aapt resource value: 0x7f070024
			public const int abc_ic_search_api_material = 2131165220;
			
			// aapt resource value: 0x7f070025
			public const int abc_ic_star_black_16dp = 2131165221;
			
			// aapt resource value: 0x7f070026
			public const int abc_ic_star_black_36dp = 2131165222;
			
			// aapt resource value: 0x7f070027
			public const int abc_ic_star_black_48dp = 2131165223;
			
			// aapt resource value: 0x7f070028
			public const int abc_ic_star_half_black_16dp = 2131165224;
			
			// aapt resource value: 0x7f070029
			public const int abc_ic_star_half_black_36dp = 2131165225;
			
			// aapt resource value: 0x7f07002a
			public const int abc_ic_star_half_black_48dp = 2131165226;
			
			// aapt resource value: 0x7f07002b
			public const int abc_ic_voice_search_api_material = 2131165227;
			
			// aapt resource value: 0x7f07002c
			public const int abc_item_background_holo_dark = 2131165228;
			
			// aapt resource value: 0x7f07002d
			public const int abc_item_background_holo_light = 2131165229;
			
			// aapt resource value: 0x7f07002e
			public const int abc_list_divider_mtrl_alpha = 2131165230;
			
			// aapt resource value: 0x7f07002f
			public const int abc_list_focused_holo = 2131165231;
			
			// aapt resource value: 0x7f070030
			public const int abc_list_longpressed_holo = 2131165232;
			
			// aapt resource value: 0x7f070031
			public const int abc_list_pressed_holo_dark = 2131165233;
			
			// aapt resource value: 0x7f070032
			public const int abc_list_pressed_holo_light = 2131165234;
			
			// aapt resource value: 0x7f070033
			public const int abc_list_selector_background_transition_holo_dark = 2131165235;
			
			// aapt resource value: 0x7f070034
			public const int abc_list_selector_background_transition_holo_light = 2131165236;
			
			// aapt resource value: 0x7f070035
			public const int abc_list_selector_disabled_holo_dark = 2131165237;
			
			// aapt resource value: 0x7f070036
			public const int abc_list_selector_disabled_holo_light = 2131165238;
			
			// aapt resource value: 0x7f070037
			public const int abc_list_selector_holo_dark = 2131165239;
			
			// aapt resource value: 0x7f070038
			public const int abc_list_selector_holo_light = 2131165240;
			
			// aapt resource value: 0x7f070039
			public const int abc_menu_hardkey_panel_mtrl_mult = 2131165241;
			
			// aapt resource value: 0x7f07003a
			public const int abc_popup_background_mtrl_mult = 2131165242;
			
			// aapt resource value: 0x7f07003b
			public const int abc_ratingbar_indicator_material = 2131165243;
			
			// aapt resource value: 0x7f07003c
			public const int abc_ratingbar_material = 2131165244;
			
			// aapt resource value: 0x7f07003d
			public const int abc_ratingbar_small_material = 2131165245;
			
			// aapt resource value: 0x7f07003e
			public const int abc_scrubber_control_off_mtrl_alpha = 2131165246;
			
			// aapt resource value: 0x7f07003f
			public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131165247;
			
			// aapt resource value: 0x7f070040
			public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131165248;
			
			// aapt resource value: 0x7f070041
			public const int abc_scrubber_primary_mtrl_alpha = 2131165249;
			
			// aapt resource value: 0x7f070042
			public const int abc_scrubber_track_mtrl_alpha = 2131165250;
			
			// aapt resource value: 0x7f070043
			public const int abc_seekbar_thumb_material = 2131165251;
			
			// aapt resource value: 0x7f070044
			public const int abc_seekbar_tick_mark_material = 2131165252;
			
			// aapt resource value: 0x7f070045
			public const int abc_seekbar_track_material = 2131165253;
			
			// aapt resource value: 0x7f070046
			public const int abc_spinner_mtrl_am_alpha = 2131165254;
			
			// aapt resource value: 0x7f070047
			public const int abc_spinner_textfield_background_material = 2131165255;
			
			// aapt resource value: 0x7f070048
			public const int abc_switch_thumb_material = 2131165256;
			
			// aapt resource value: 0x7f070049
			public const int abc_switch_track_mtrl_alpha = 2131165257;
			
			// aapt resource value: 0x7f07004a
			public const int abc_tab_indicator_material = 2131165258;
			
			// aapt resource value: 0x7f07004b
			public const int abc_tab_indicator_mtrl_alpha = 2131165259;
			
			// aapt resource value: 0x7f07004c
			public const int abc_text_cursor_material = 2131165260;
			
			// aapt resource value: 0x7f07004d
			public const int abc_text_select_handle_left_mtrl_dark = 2131165261;
			
			// aapt resource value: 0x7f07004e
			public const int abc_text_select_handle_left_mtrl_light = 2131165262;
			
			// aapt resource value: 0x7f07004f
			public const int abc_text_select_handle_middle_mtrl_dark = 2131165263;
			
			// aapt resource value: 0x7f070050
			public const int abc_text_select_handle_middle_mtrl_light = 2131165264;
			
			// aapt resource value: 0x7f070051
			public const int abc_text_select_handle_right_mtrl_dark = 2131165265;
			
			// aapt resource value: 0x7f070052
			public const int abc_text_select_handle_right_mtrl_light = 2131165266;
			
			// aapt resource value: 0x7f070053
			public const int abc_textfield_activated_mtrl_alpha = 2131165267;
			
			// aapt resource value: 0x7f070054
			public const int abc_textfield_default_mtrl_alpha = 2131165268;
			
			// aapt resource value: 0x7f070055
			public const int abc_textfield_search_activated_mtrl_alpha = 2131165269;
			
			// aapt resource value: 0x7f070056
			public const int abc_textfield_search_default_mtrl_alpha = 2131165270;
			
			// aapt resource value: 0x7f070057
			public const int abc_textfield_search_material = 2131165271;
			
			// aapt resource value: 0x7f070058
			public const int abc_vector_test = 2131165272;
			
			// aapt resource value: 0x7f070059
			public const int ActionModeBackground = 2131165273;
			
			// aapt resource value: 0x7f07005a
			public const int arrow_down = 2131165274;
			
			// aapt resource value: 0x7f07005b
			public const int artwork_default = 2131165275;
			
			// aapt resource value: 0x7f07005c
			public const int artwork_error = 2131165276;
			
			// aapt resource value: 0x7f07005d
			public const int artwork_folder = 2131165277;
			
			// aapt resource value: 0x7f07005e
			public const int avd_hide_password = 2131165278;
			
			// aapt resource value: 0x7f07005f
			public const int avd_show_password = 2131165279;
			
			// aapt resource value: 0x7f070060
			public const int Border = 2131165280;
			
			// aapt resource value: 0x7f070061
			public const int BorderedListItem = 2131165281;
			
			// aapt resource value: 0x7f070062
			public const int bullet = 2131165282;
			
			// aapt resource value: 0x7f070063
			public const int ButtonCheckbox = 2131165283;
			
			// aapt resource value: 0x7f070064
			public const int ButtonDelete = 2131165284;
			
			// aapt resource value: 0x7f070065
			public const int ButtonEdit = 2131165285;
			
			// aapt resource value: 0x7f070066
			public const int ButtonInformationImage = 2131165286;
			
			// aapt resource value: 0x7f070067
			public const int ButtonMoreImage = 2131165287;
			
			// aapt resource value: 0x7f070068
			public const int ButtonMoreTrackImage = 2131165288;
			
			// aapt resource value: 0x7f070069
			public const int ButtonMute = 2131165289;
			
			// aapt resource value: 0x7f07006a
			public const int ButtonNext = 2131165290;
			
			// aapt resource value: 0x7f07006b
			public const int ButtonPause = 2131165291;
			
			// aapt resource value: 0x7f07006c
			public const int ButtonPlay = 2131165292;
			
			// aapt resource value: 0x7f07006d
			public const int ButtonPlayLaterImage = 2131165293;
			
			// aapt resource value: 0x7f07006e
			public const int ButtonPlayNextImage = 2131165294;
			
			// aapt resource value: 0x7f07006f
			public const int ButtonPlayNowImage = 2131165295;
			
			// aapt resource value: 0x7f070070
			public const int ButtonPrevious = 2131165296;
			
			// aapt resource value: 0x7f070071
			public const int ButtonStop = 2131165297;
			
			// aapt resource value: 0x7f070072
			public const int ButtonSwap = 2131165298;
			
			// aapt resource value: 0x7f070073
			public const int ButtonTextColour = 2131165299;
			
			// aapt resource value: 0x7f070074
			public const int ButtonUnlinkImage = 2131165300;
			
			// aapt resource value: 0x7f070075
			public const int ButtonVolume = 2131165301;
			
			// aapt resource value: 0x7f070076
			public const int lorvonor_placeholder = 2131165302;
			
			// aapt resource value: 0x7f070077
			public const int CheckBoxStates = 2131165303;
			
			// aapt resource value: 0x7f070078
			public const int Chevron = 2131165304;
			
			// aapt resource value: 0x7f070079
			public const int chevron_active = 2131165305;
			
			// aapt resource value: 0x7f07007a
			public const int chevron_default = 2131165306;
			
			// aapt resource value: 0x7f07007b
			public const int chevron_pressed = 2131165307;
			
			// aapt resource value: 0x7f07007c
			public const int close = 2131165308;
			
			// aapt resource value: 0x7f07007d
			public const int collapse = 2131165309;
			
			// aapt resource value: 0x7f07007e
			public const int deezer_placeholder = 2131165310;
			
			// aapt resource value: 0x7f07007f
			public const int design_bottom_navigation_item_background = 2131165311;
			
			// aapt resource value: 0x7f070080
			public const int design_fab_background = 2131165312;
			
			// aapt resource value: 0x7f070081
			public const int design_ic_visibility = 2131165313;
			
			// aapt resource value: 0x7f070082
			public const int design_ic_visibility_off = 2131165314;
			
			// aapt resource value: 0x7f070083
			public const int design_password_eye = 2131165315;
			
			// aapt resource value: 0x7f070084
			public const int design_snackbar_background = 2131165316;
			
			// aapt resource value: 0x7f070085
			public const int disc = 2131165317;
			
			// aapt resource value: 0x7f070086
			public const int download = 2131165318;
			
			// aapt resource value: 0x7f070087
			public const int DrawerTile = 2131165319;
			
			// aapt resource value: 0x7f070088
			public const int drawertile_default = 2131165320;
			
			// aapt resource value: 0x7f070089
			public const int drawertile_pressed = 2131165321;
			
			// aapt resource value: 0x7f07008a
			public const int expand = 2131165322;
			
			// aapt resource value: 0x7f07008b
			public const int FastScrollBackground = 2131165323;
			
			// aapt resource value: 0x7f07008c
			public const int hamburger = 2131165324;
			
			// aapt resource value: 0x7f07008d
			public const int Highlight = 2131165325;
			
			// aapt resource value: 0x7f07008e
			public const int hint_lorvonor = 2131165326;
			
			// aapt resource value: 0x7f07008f
			public const int hint_deezer = 2131165327;
			
			// aapt resource value: 0x7f070090
			public const int hint_qobuz = 2131165328;
			
			// aapt resource value: 0x7f070091
			public const int hint_spotify = 2131165329;
			
			// aapt resource value: 0x7f070092
			public const int hint_tidal = 2131165330;
			
			// aapt resource value: 0x7f070093
			public const int hint_tunein = 2131165331;
			
			// aapt resource value: 0x7f070094
			public const int ic_action_addto = 2131165332;
			
			// aapt resource value: 0x7f070095
			public const int ic_action_addto_pressed = 2131165333;
			
			// aapt resource value: 0x7f070096
			public const int ic_action_checkbox = 2131165334;
			
			// aapt resource value: 0x7f070097
			public const int ic_action_checkbox_check = 2131165335;
			
			// aapt resource value: 0x7f070098
			public const int ic_action_delete = 2131165336;
			
			// aapt resource value: 0x7f070099
			public const int ic_action_delete_off = 2131165337;
			
			// aapt resource value: 0x7f07009a
			public const int ic_action_delete_pressed = 2131165338;
			
			// aapt resource value: 0x7f07009b
			public const int ic_action_favourite = 2131165339;
			
			// aapt resource value: 0x7f07009c
			public const int ic_action_group = 2131165340;
			
			// aapt resource value: 0x7f07009d
			public const int ic_action_info = 2131165341;
			
			// aapt resource value: 0x7f07009e
			public const int ic_action_info_pressed = 2131165342;
			
			// aapt resource value: 0x7f07009f
			public const int ic_action_logout = 2131165343;
			
			// aapt resource value: 0x7f0700a0
			public const int ic_action_more = 2131165344;
			
			// aapt resource value: 0x7f0700a1
			public const int ic_action_more_active = 2131165345;
			
			// aapt resource value: 0x7f0700a2
			public const int ic_action_more_pressed = 2131165346;
			
			// aapt resource value: 0x7f0700a3
			public const int ic_action_pin = 2131165347;
			
			// aapt resource value: 0x7f0700a4
			public const int ic_action_play_later = 2131165348;
			
			// aapt resource value: 0x7f0700a5
			public const int ic_action_play_later_disabled = 2131165349;
			
			// aapt resource value: 0x7f0700a6
			public const int ic_action_play_later_pressed = 2131165350;
			
			// aapt resource value: 0x7f0700a7
			public const int ic_action_play_next = 2131165351;
			
			// aapt resource value: 0x7f0700a8
			public const int ic_action_play_next_disabled = 2131165352;
			
			// aapt resource value: 0x7f0700a9
			public const int ic_action_play_next_pressed = 2131165353;
			
			// aapt resource value: 0x7f0700aa
			public const int ic_action_play_now = 2131165354;
			
			// aapt resource value: 0x7f0700ab
			public const int ic_action_play_now_disabled = 2131165355;
			
			// aapt resource value: 0x7f0700ac
			public const int ic_action_play_now_pressed = 2131165356;
			
			// aapt resource value: 0x7f0700ad
			public const int ic_action_playlist = 2131165357;
			
			// aapt resource value: 0x7f0700ae
			public const int ic_action_reconnect = 2131165358;
			
			// aapt resource value: 0x7f0700af
			public const int ic_action_refresh = 2131165359;
			
			// aapt resource value: 0x7f0700b0
			public const int ic_action_repeat_off = 2131165360;
			
			// aapt resource value: 0x7f0700b1
			public const int ic_action_repeat_on = 2131165361;
			
			// aapt resource value: 0x7f0700b2
			public const int ic_action_rooms = 2131165362;
			
			// aapt resource value: 0x7f0700b3
			public const int ic_action_root = 2131165363;
			
			// aapt resource value: 0x7f0700b4
			public const int ic_action_save = 2131165364;
			
			// aapt resource value: 0x7f0700b5
			public const int ic_action_save_pressed = 2131165365;
			
			// aapt resource value: 0x7f0700b6
			public const int ic_action_search = 2131165366;
			
			// aapt resource value: 0x7f0700b7
			public const int ic_action_settings = 2131165367;
			
			// aapt resource value: 0x7f0700b8
			public const int ic_action_settings_pressed = 2131165368;
			
			// aapt resource value: 0x7f0700b9
			public const int ic_action_shuffle_off = 2131165369;
			
			// aapt resource value: 0x7f0700ba
			public const int ic_action_shuffle_on = 2131165370;
			
			// aapt resource value: 0x7f0700bb
			public const int ic_action_standby = 2131165371;
			
			// aapt resource value: 0x7f0700bc
			public const int ic_action_standby_off = 2131165372;
			
			// aapt resource value: 0x7f0700bd
			public const int ic_action_star = 2131165373;
			
			// aapt resource value: 0x7f0700be
			public const int ic_action_starred = 2131165374;
			
			// aapt resource value: 0x7f0700bf
			public const int ic_action_swap_off = 2131165375;
			
			// aapt resource value: 0x7f0700c0
			public const int ic_action_swap_on = 2131165376;
			
			// aapt resource value: 0x7f0700c1
			public const int ic_action_unfavourite = 2131165377;
			
			// aapt resource value: 0x7f0700c2
			public const int ic_action_unlink = 2131165378;
			
			// aapt resource value: 0x7f0700c3
			public const int ic_action_unlink_pressed = 2131165379;
			
			// aapt resource value: 0x7f0700c4
			public const int ic_hint_pins_shuffle = 2131165380;
			
			// aapt resource value: 0x7f0700c5
			public const int Icon = 2131165381;
			
			// aapt resource value: 0x7f0700c6
			public const int ImageBottomTitleOverlay = 2131165382;
			
			// aapt resource value: 0x7f0700c7
			public const int input = 2131165383;
			
			// aapt resource value: 0x7f0700c8
			public const int input_type_analog_3point5mm = 2131165384;
			
			// aapt resource value: 0x7f0700c9
			public const int input_type_analog_balanced = 2131165385;
			
			// aapt resource value: 0x7f0700ca
			public const int input_type_analog_rca = 2131165386;
			
			// aapt resource value: 0x7f0700cb
			public const int input_type_default = 2131165387;
			
			// aapt resource value: 0x7f0700cc
			public const int input_type_hdmi = 2131165388;
			
			// aapt resource value: 0x7f0700cd
			public const int input_type_spdif = 2131165389;
			
			// aapt resource value: 0x7f0700ce
			public const int input_type_tos = 2131165390;
			
			// aapt resource value: 0x7f0700cf
			public const int inputs = 2131165391;
			
			// aapt resource value: 0x7f0700d0
			public const int justlisten = 2131165392;
			
			// aapt resource value: 0x7f0700d1
			public const int peldevio_logo_white = 2131165393;
			
			// aapt resource value: 0x7f0700d2
			public const int ListItem = 2131165394;
			
			// aapt resource value: 0x7f0700d3
			public const int ListItem_Default = 2131165395;
			
			// aapt resource value: 0x7f0700d4
			public const int ListItem_Pressed = 2131165396;
			
			// aapt resource value: 0x7f0700d5
			public const int ListItem_Selected = 2131165397;
			
			// aapt resource value: 0x7f0700d6
			public const int mediaapps = 2131165398;
			
			// aapt resource value: 0x7f0700d7
			public const int multiroom = 2131165399;
			
			// aapt resource value: 0x7f0700d8
			public const int mute = 2131165400;
			
			// aapt resource value: 0x7f0700d9
			public const int mymusic = 2131165401;
			
			// aapt resource value: 0x7f0700da
			public const int myplaylists = 2131165402;
			
			// aapt resource value: 0x7f0700db
			public const int navigation_empty_icon = 2131165403;
			
			// aapt resource value: 0x7f0700dc
			public const int next = 2131165404;
			
			// aapt resource value: 0x7f0700dd
			public const int next_disabled = 2131165405;
			
			// aapt resource value: 0x7f0700de
			public const int next_pressed = 2131165406;
			
			// aapt resource value: 0x7f0700df
			public const int Notch = 2131165407;
			
			// aapt resource value: 0x7f0700e0
			public const int notification_action_background = 2131165408;
			
			// aapt resource value: 0x7f0700e1
			public const int notification_bg = 2131165409;
			
			// aapt resource value: 0x7f0700e2
			public const int notification_bg_low = 2131165410;
			
			// aapt resource value: 0x7f0700e3
			public const int notification_bg_low_normal = 2131165411;
			
			// aapt resource value: 0x7f0700e4
			public const int notification_bg_low_pressed = 2131165412;
			
			// aapt resource value: 0x7f0700e5
			public const int notification_bg_normal = 2131165413;
			
			// aapt resource value: 0x7f0700e6
			public const int notification_bg_normal_pressed = 2131165414;
			
			// aapt resource value: 0x7f0700e7
			public const int notification_icon_background = 2131165415;
			
			// aapt resource value: 0x7f0700e8
			public const int notification_template_icon_bg = 2131165416;
			
			// aapt resource value: 0x7f0700e9
			public const int notification_template_icon_low_bg = 2131165417;
			
			// aapt resource value: 0x7f0700ea
			public const int notification_tile_bg = 2131165418;
			
			// aapt resource value: 0x7f0700eb
			public const int notify_panel_notification_icon_bg = 2131165419;
			
			// aapt resource value: 0x7f0700ec
			public const int pause = 2131165420;
			
			// aapt resource value: 0x7f0700ed
			public const int pause_disabled = 2131165421;
			
			// aapt resource value: 0x7f0700ee
			public const int pause_pressed = 2131165422;
			
			// aapt resource value: 0x7f0700ef
			public const int Pin = 2131165423;
			
			// aapt resource value: 0x7f0700f0
			public const int pins = 2131165424;
			
			// aapt resource value: 0x7f0700f1
			public const int play = 2131165425;
			
			// aapt resource value: 0x7f0700f2
			public const int play_disabled = 2131165426;
			
			// aapt resource value: 0x7f0700f3
			public const int play_pressed = 2131165427;
			
			// aapt resource value: 0x7f0700f4
			public const int previous = 2131165428;
			
			// aapt resource value: 0x7f0700f5
			public const int previous_disabled = 2131165429;
			
			// aapt resource value: 0x7f0700f6
			public const int previous_pressed = 2131165430;
			
			// aapt resource value: 0x7f0700f7
			public const int qobuz_placeholder = 2131165431;
			
			// aapt resource value: 0x7f0700f8
			public const int quality_cd = 2131165432;
			
			// aapt resource value: 0x7f0700f9
			public const int quality_hd = 2131165433;
			
			// aapt resource value: 0x7f0700fa
			public const int radio = 2131165434;
			
			// aapt resource value: 0x7f0700fb
			public const int RotaryControl = 2131165435;
			
			// aapt resource value: 0x7f0700fc
			public const int RotaryControlHandle = 2131165436;
			
			// aapt resource value: 0x7f0700fd
			public const int RotaryControlHandle_Default = 2131165437;
			
			// aapt resource value: 0x7f0700fe
			public const int RotaryControlHandle_Pressed = 2131165438;
			
			// aapt resource value: 0x7f0700ff
			public const int RotaryControlHandleTrack = 2131165439;
			
			// aapt resource value: 0x7f070100
			public const int RotaryControlProgress = 2131165440;
			
			// aapt resource value: 0x7f070101
			public const int RotaryControlProgress_Default = 2131165441;
			
			// aapt resource value: 0x7f070102
			public const int RotaryControlProgress_Disabled = 2131165442;
			
			// aapt resource value: 0x7f070103
			public const int RotaryControlProgress_Pressed = 2131165443;
			
			// aapt resource value: 0x7f070104
			public const int SelectableTextColour = 2131165444;
			
			// aapt resource value: 0x7f070105
			public const int Selected = 2131165445;
			
			// aapt resource value: 0x7f070106
			public const int selected_disc = 2131165446;
			
			// aapt resource value: 0x7f070107
			public const int selected_inputs = 2131165447;
			
			// aapt resource value: 0x7f070108
			public const int selected_mediaapps = 2131165448;
			
			// aapt resource value: 0x7f070109
			public const int selected_multiroom = 2131165449;
			
			// aapt resource value: 0x7f07010a
			public const int selected_mymusic = 2131165450;
			
			// aapt resource value: 0x7f07010b
			public const int selected_myplaylists = 2131165451;
			
			// aapt resource value: 0x7f07010c
			public const int selected_pins = 2131165452;
			
			// aapt resource value: 0x7f07010d
			public const int selected_radio = 2131165453;
			
			// aapt resource value: 0x7f07010e
			public const int sender = 2131165454;
			
			// aapt resource value: 0x7f07010f
			public const int songcast = 2131165455;
			
			// aapt resource value: 0x7f070110
			public const int splashicon = 2131165456;
			
			// aapt resource value: 0x7f070111
			public const int spotify = 2131165457;
			
			// aapt resource value: 0x7f070112
			public const int spotify_logo = 2131165458;
			
			// aapt resource value: 0x7f070113
			public const int SpotifyButton = 2131165459;
			
			// aapt resource value: 0x7f070114
			public const int stop = 2131165460;
			
			// aapt resource value: 0x7f070115
			public const int stop_disabled = 2131165461;
			
			// aapt resource value: 0x7f070116
			public const int stop_pressed = 2131165462;
			
			// aapt resource value: 0x7f070117
			public const int TextColour = 2131165463;
			
			// aapt resource value: 0x7f070118
			public const int tidal_placeholder = 2131165464;
			
			// aapt resource value: 0x7f070119
			public const int tidal_sm = 2131165465;
			
			// aapt resource value: 0x7f07011a
			public const int ToolbarBackground = 2131165466;
			
			// aapt resource value: 0x7f07011b
			public const int tooltip_frame_dark = 2131165467;
			
			// aapt resource value: 0x7f07011c
			public const int tooltip_frame_light = 2131165468;
			
			// aapt resource value: 0x7f07011d
			public const int volume = 2131165469;
			
			// aapt resource value: 0x7f07011e
			public const int volume_disabled = 2131165470;
			
			// aapt resource value: 0x7f07011f
			public const int volume_pressed = 2131165471;
			
			// aapt resource value: 0x7f070120
			public const int volume_selected = 2131165472;

			// aapt resource value: 0x7f070121
			public const int warning = 2131165473;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
