/* Run-time fix for this machine's libgdiplus 6.1 with pango 1.50, an LD_PRELOAD library.
 * A PrivateFontCollection's pango font map reads its config's fonts once, when libgdiplus
 * sets the config, before any file is added: a Font from such a family has no metrics
 * (FontFamilyNotFound). After libgdiplus adds a font file to a config, this tells the
 * font map of that config that the config changed. */
#define _GNU_SOURCE
#include <dlfcn.h>

#define MAX_MAPS 64

static void *maps[MAX_MAPS], *configs[MAX_MAPS];
static int count;

void pango_fc_font_map_set_config(void *map, void *config)
{
	static void (*real_set_config)(void *, void *);

	if (!real_set_config)
		real_set_config = (void (*)(void *, void *))dlsym(RTLD_NEXT, "pango_fc_font_map_set_config");
	if (count < MAX_MAPS) {
		maps[count] = map;
		configs[count++] = config;
	}
	real_set_config(map, config);
}

int FcConfigAppFontAddFile(void *config, const unsigned char *file)
{
	static int (*real_add_file)(void *, const unsigned char *);
	void (*config_changed)(void *) = (void (*)(void *))dlsym(RTLD_DEFAULT, "pango_fc_font_map_config_changed");
	int result, i;

	if (!real_add_file)
		real_add_file = (int (*)(void *, const unsigned char *))dlsym(RTLD_NEXT, "FcConfigAppFontAddFile");
	result = real_add_file(config, file);
	for (i = 0; i < count && config_changed; i++)
		if (configs[i] == config)
			config_changed(maps[i]);
	return result;
}
